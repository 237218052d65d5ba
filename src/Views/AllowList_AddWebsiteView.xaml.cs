/*
 * Code-behind for the allow list's add-website view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AllowList_AddWebsiteView : UserControl
    {
        public AllowList_AddWebsiteView()
        {
            InitializeComponent();
        }
    }
}
