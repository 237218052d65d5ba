/*
 * Code-behind of the buy VPN view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class BuyVPNView : UserControl
    {
        public BuyVPNView()
        {
            InitializeComponent();
        }
    }
}
