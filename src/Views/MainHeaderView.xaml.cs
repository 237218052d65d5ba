/*
 * Code-behind of the main header view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class MainHeaderView : UserControl
    {
        public MainHeaderView()
        {
            InitializeComponent();
        }
    }
}
