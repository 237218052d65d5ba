/*
 * Runs a rotation storyboard taken from the control's resources while the control is visible, and
 * stops it whenever the control becomes hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PelvaZo.Views
{
    /// <summary>
    /// Interaction logic for LoadingAnimation.xaml
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        private Storyboard _storyBoard;

        public LoadingAnimation()
        {
            InitializeComponent();
            // TryFindResource returns null when the key is not found, and the as-cast gives null
            // for a non-storyboard resource. In either case the visibility handler does nothing.
            _storyBoard = TryFindResource("RotateStoryboard") as Storyboard;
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
