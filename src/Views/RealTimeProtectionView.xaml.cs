/*
 * Code-behind of the real-time protection view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class RealTimeProtectionView : UserControl
    {
        public RealTimeProtectionView()
        {
            InitializeComponent();
        }
    }
}
