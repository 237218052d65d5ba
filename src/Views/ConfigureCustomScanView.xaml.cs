/*
 * Code-behind of the custom scan configuration view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ConfigureCustomScanView : UserControl
    {
        public ConfigureCustomScanView()
        {
            InitializeComponent();
        }
    }
}
