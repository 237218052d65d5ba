/*
 * Code-behind of the scheduled scan time and date view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScheduleScanTimeDateView : UserControl
    {
        public ScheduleScanTimeDateView()
        {
            InitializeComponent();
        }
    }
}
