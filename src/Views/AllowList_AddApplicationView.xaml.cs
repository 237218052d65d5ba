/*
 * Code-behind for the allow list's add-application view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AllowList_AddApplicationView : UserControl
    {
        public AllowList_AddApplicationView()
        {
            InitializeComponent();
        }
    }
}
