using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicVPNCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which declares an empty grid for the VPN card.
        /// </summary>
        public ClassicVPNCardView()
        {
            InitializeComponent();
        }
    }
}
