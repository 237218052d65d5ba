/*
 * Code-behind of the detection history view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DetectionHistoryView : UserControl
    {
        public DetectionHistoryView()
        {
            InitializeComponent();
        }
    }
}
