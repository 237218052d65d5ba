/*
 * Runs a rotation storyboard from the control's resources as soon as the control is constructed.
 * It then restarts the storyboard whenever the control becomes visible and stops it when the
 * control is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for LoadingAnimationThick.xaml
    /// </summary>
    public partial class LoadingAnimationThick : UserControl
    {
        private Storyboard _storyBoard;

        public LoadingAnimationThick()
        {
            InitializeComponent();
            _storyBoard = TryFindResource("RotateStoryboard") as Storyboard;
            // Starting here lets the spin run before any visibility change is raised. A later
            // Begin call restarts the storyboard from its start.
            _storyBoard.Begin();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_storyBoard is null)
            {
                return;
            }

            // The new value of IsVisible is always a bool.
            if ((bool)e.NewValue)
            {
                _storyBoard.Begin();
            }
            else
            {
                _storyBoard.Stop();
            }
        }

        
    }
}
