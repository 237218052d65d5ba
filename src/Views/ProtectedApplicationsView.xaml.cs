/*
 * Code-behind of the protected applications list view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ProtectedApplicationsView : UserControl
    {
        public ProtectedApplicationsView()
        {
            InitializeComponent();
        }
    }
}
