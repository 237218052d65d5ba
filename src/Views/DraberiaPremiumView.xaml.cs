/*
 * Code-behind of the Draberia Premium view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class DraberiaPremiumView : UserControl
    {
        public DraberiaPremiumView()
        {
            InitializeComponent();
        }
    }
}
