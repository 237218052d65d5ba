using System.Windows.Controls;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for DashboardWithBlogView.xaml
    /// </summary>
    public partial class DashboardWithBlogView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the layout holds a nested LeftGrid.
        /// </summary>
        public DashboardWithBlogView()
        {
            InitializeComponent();
        }
    }
}
