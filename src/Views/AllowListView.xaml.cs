/*
 * Code-behind of the allow list view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AllowListView : UserControl
    {
        public AllowListView()
        {
            InitializeComponent();
        }
    }
}
