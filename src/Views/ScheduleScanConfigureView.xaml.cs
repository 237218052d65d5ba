/*
 * Code-behind of the scheduled scan configuration view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScheduleScanConfigureView : UserControl
    {
        public ScheduleScanConfigureView()
        {
            InitializeComponent();
        }
    }
}
