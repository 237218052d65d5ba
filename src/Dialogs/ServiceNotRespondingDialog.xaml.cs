/*
 * Dialog view whose code only loads its markup; content and bindings live in the XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Dialogs
{
    public partial class ServiceNotRespondingDialog : UserControl
    {
        public ServiceNotRespondingDialog()
        {
            InitializeComponent();
        }
    }
}
