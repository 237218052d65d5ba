/*
 * Code-behind of the SELTANIAConfirmationView; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SELTANIAConfirmationView : UserControl
    {
        public SELTANIAConfirmationView()
        {
            InitializeComponent();
        }
    }
}
