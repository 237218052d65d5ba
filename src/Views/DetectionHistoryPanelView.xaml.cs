using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DetectionHistoryPanelView : UserControl
    {
        public DetectionHistoryPanelView()
        {
            InitializeComponent();
        }
    }
}
