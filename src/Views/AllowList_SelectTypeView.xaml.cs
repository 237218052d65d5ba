/*
 * Code-behind for the allow list's type selection view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AllowList_SelectTypeView : UserControl
    {
        public AllowList_SelectTypeView()
        {
            InitializeComponent();
        }
    }
}
