using PelvaZo.Events;
using System.Windows;
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ClassicDashboardView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML, which lays out the classic dashboard's regions.
        /// </summary>
        public ClassicDashboardView()
        {
            InitializeComponent();
        }
    }
}
