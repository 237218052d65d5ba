/*
 * Dialog view whose code only loads its markup from XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Dialogs
{
    public partial class SkipThreatsDialog : UserControl
    {
        public SkipThreatsDialog()
        {
            InitializeComponent();
        }
    }
}
