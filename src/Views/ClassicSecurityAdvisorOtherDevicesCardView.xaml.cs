using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicSecurityAdvisorOtherDevicesCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which holds the OtherDevicesListView list.
        /// </summary>
        public ClassicSecurityAdvisorOtherDevicesCardView()
        {
            InitializeComponent();
        }
    }
}
