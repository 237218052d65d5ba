/*
 * Only loads the view's XAML; the code-behind adds no behavior.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class Verify2FAView : UserControl
    {
        public Verify2FAView()
        {
            InitializeComponent();
        }
    }
}
