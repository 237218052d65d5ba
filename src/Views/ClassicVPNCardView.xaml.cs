using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicVPNCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the VPN card.
        /// </summary>
        public ClassicVPNCardView()
        {
            InitializeComponent();
        }
    }
}
