using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDashboardNotificationAreaView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the notification area.
        /// </summary>
        public ClassicDashboardNotificationAreaView()
        {
            InitializeComponent();
        }
    }
}
