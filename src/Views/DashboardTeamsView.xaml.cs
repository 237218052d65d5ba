using System.Windows.Controls;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for DashboardTeamsView.xaml
    /// </summary>
    public partial class DashboardTeamsView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the layout holds a nested LeftGrid.
        /// </summary>
        public DashboardTeamsView()
        {
            InitializeComponent();

        }
    }
}
