/*
 * Code-behind of the quarantined items view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class QuarantinedItemsView : UserControl
    {
        public QuarantinedItemsView()
        {
            InitializeComponent();
        }
    }
}
