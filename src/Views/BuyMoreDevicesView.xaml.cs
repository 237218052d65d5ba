/*
 * Code-behind of the buy-more-devices view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class BuyMoreDevicesView : UserControl
    {
        public BuyMoreDevicesView()
        {
            InitializeComponent();
        }
    }
}
