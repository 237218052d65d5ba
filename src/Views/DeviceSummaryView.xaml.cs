/*
 * Code-behind of the device summary view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DeviceSummaryView : UserControl
    {
        public DeviceSummaryView()
        {
            InitializeComponent();
        }
    }
}
