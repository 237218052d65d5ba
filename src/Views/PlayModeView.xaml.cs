/*
 * Code-behind of the play mode view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class PlayModeView : UserControl
    {
        public PlayModeView()
        {
            InitializeComponent();
        }
    }
}
