using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicRealTimeProtectionCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the real-time protection card.
        /// </summary>
        public ClassicRealTimeProtectionCardView()
        {
            InitializeComponent();
        }
    }
}
