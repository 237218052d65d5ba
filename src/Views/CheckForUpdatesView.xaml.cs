/*
 * Code-behind of the check-for-updates view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class CheckForUpdatesView : UserControl
    {
        public CheckForUpdatesView()
        {
            InitializeComponent();
        }
    }
}
