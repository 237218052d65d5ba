/*
 * Code-behind for the license key or code activation view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ActivateLicenseKeyOrMBCodeView : UserControl
    {
        public ActivateLicenseKeyOrMBCodeView()
        {
            InitializeComponent();
        }
    }
}
