using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicSecurityAdvisorOtherDevicesCardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, whose grid holds the OtherDevicesListView list.
        /// </summary>
        public ClassicSecurityAdvisorOtherDevicesCardView()
        {
            InitializeComponent();
        }
    }
}
