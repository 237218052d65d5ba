using System.Windows.Controls;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the layout holds a nested LeftGrid.
        /// </summary>
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
