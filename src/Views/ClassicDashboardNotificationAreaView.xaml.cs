using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDashboardNotificationAreaView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which declares an empty grid for the notification area.
        /// </summary>
        public ClassicDashboardNotificationAreaView()
        {
            InitializeComponent();
        }
    }
}
