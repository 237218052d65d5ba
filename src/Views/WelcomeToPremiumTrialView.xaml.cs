/*
 * Only loads this view's XAML layout; the code-behind adds no other behavior.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class WelcomeToPremiumTrialView : UserControl
    {
        public WelcomeToPremiumTrialView()
        {
            InitializeComponent();
        }        
    }
}
