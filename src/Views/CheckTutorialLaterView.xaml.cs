/*
 * Code-behind of the check-tutorial-later view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class CheckTutorialLaterView : UserControl
    {
        public CheckTutorialLaterView()
        {
            InitializeComponent();
        }
    }
}
