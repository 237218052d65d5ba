/*
 * Code-behind for the allow list's add file or folder view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AllowList_AddFileOrFolderView : UserControl
    {
        public AllowList_AddFileOrFolderView()
        {
            InitializeComponent();
        }
    }
}
