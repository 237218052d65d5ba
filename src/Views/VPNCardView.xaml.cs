using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class VPNCardView : UserControl
    {
        public VPNCardView()
        {
            InitializeComponent();
        }
    }
}
