/*
 * Code-behind of the protect-application view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ProtectApplicationView : UserControl
    {
        public ProtectApplicationView()
        {
            InitializeComponent();
        }
    }
}
