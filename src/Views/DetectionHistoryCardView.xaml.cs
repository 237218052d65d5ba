/*
 * Code-behind of the detection history card view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DetectionHistoryCardView : UserControl
    {
        public DetectionHistoryCardView()
        {
            InitializeComponent();
        }
    }
}
