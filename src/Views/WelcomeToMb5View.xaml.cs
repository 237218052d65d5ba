/*
 * A user control whose constructor only loads its markup content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class WelcomeToMb5View : UserControl
    {
        public WelcomeToMb5View()
        {
            InitializeComponent();
        }
    }
}
