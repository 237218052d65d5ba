using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDetectionHistoryCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which declares an empty grid for the detection history
        /// card.
        /// </summary>
        public ClassicDetectionHistoryCardView()
        {
            InitializeComponent();
        }
    }
}
