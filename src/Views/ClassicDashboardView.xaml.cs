using PelvaZo.Events;
using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDashboardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which declares an empty grid for the classic dashboard.
        /// </summary>
        public ClassicDashboardView()
        {
            InitializeComponent();
        }
    }
}
