/*
 * Code-behind of the real-time protection card view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class RealTimeProtectionCardView : UserControl
    {
        public RealTimeProtectionCardView()
        {
            InitializeComponent();
        }
    }
}
