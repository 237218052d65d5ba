/*
 * Reports a notification as auto-dismissed when its control unloads without the user closing it.
 * On Unloaded it runs AutoDismissedCommand with a null parameter unless ClosedByUserInteraction is
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
    public class NotificationAutoDismissedBehavior : Behavior<UserControl>
    {
        /// <summary>
        /// Defaults to false, so unless it is set before the control unloads, every unload counts
        /// as an automatic dismissal.
        /// </summary>
        public static readonly DependencyProperty ClosedByUserInteractionProperty = DependencyProperty.Register(
            "ClosedByUserInteraction", typeof(bool), typeof(NotificationAutoDismissedBehavior));

        public bool ClosedByUserInteraction
        {
            get { return (bool)GetValue(ClosedByUserInteractionProperty); }
            set { SetValue(ClosedByUserInteractionProperty, value); }
        }

        public static readonly DependencyProperty AutoDismissedCommandProperty = DependencyProperty.Register(
            "AutoDismissedCommand", typeof(ICommand), typeof(NotificationAutoDismissedBehavior));

        public ICommand AutoDismissedCommand
        {
            get { return (ICommand)GetValue(AutoDismissedCommandProperty); }
            set { SetValue(AutoDismissedCommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject == null)
            {
                return;
            }

            // Weak subscription, so the control's Unloaded event does not keep the behavior alive;
            // with no associated object nothing is subscribed.
            WeakEventManager<UserControl, EventArgs>.AddHandler(AssociatedObject, nameof(AssociatedObject.Unloaded), OnUnloaded);
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            if (!ClosedByUserInteraction)
            {
                // A null command is skipped.
                AutoDismissedCommand?.Execute(null);
            }
        }
    }
}
