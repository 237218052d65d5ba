/*
 * Code-behind of the main navigation bar; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class MainNavigationBarView : UserControl
    {
        public MainNavigationBarView()
        {
            InitializeComponent();
        }
    }
}
