using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDetectionHistoryCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the detection history card.
        /// </summary>
        public ClassicDetectionHistoryCardView()
        {
            InitializeComponent();
        }
    }
}
