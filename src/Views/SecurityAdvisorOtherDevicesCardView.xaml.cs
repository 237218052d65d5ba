using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class SecurityAdvisorOtherDevicesCardView : UserControl
    {
        public SecurityAdvisorOtherDevicesCardView()
        {
            InitializeComponent();
        }
    }
}
