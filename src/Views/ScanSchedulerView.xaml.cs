/*
 * Code-behind of the scan scheduler view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanSchedulerView : UserControl
    {
        public ScanSchedulerView()
        {
            InitializeComponent();
        }
    }
}
