/*
 * Code-behind for the view that adds a VPN connection rule; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AddVPNConnectionRuleView : UserControl
    {
        public AddVPNConnectionRuleView()
        {
            InitializeComponent();
        }
    }
}
