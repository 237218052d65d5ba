/*
 * A toggle button that scrolls itself into view within any enclosing scrollable area each time it
 * becomes checked.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace PelvaZo.Helpers
{
    public class SecurityAdvisorItemToggleButtonView : ToggleButton
    {
        public SecurityAdvisorItemToggleButtonView()
        {
            Checked += OnChecked;
        }

        private static void OnChecked(object sender, RoutedEventArgs e)
        {
            (sender as ToggleButton)?.BringIntoView();
        }
    }
}
