/*
 * Makes the attached element take the size of its nearest visual ancestor Grid named
 * "PrimaryModalGrid". On Loaded, unless DisableBehavior is set, it searches upward for that grid
 * and copies the grid's actual width and height. It then follows the grid's SizeChanged events and
 * copies the size again after each change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
    public class PrimaryModalSizeSynchronizationBehavior : Behavior<System.Windows.FrameworkElement>
    {
        /// <summary>
        /// Checked only when Loaded fires; setting it afterwards does not stop size updates that
        /// are already subscribed.
        /// </summary>
        public static readonly DependencyProperty DisableBehaviorProperty = DependencyProperty.Register(
            "DisableBehavior", typeof(bool), typeof(PrimaryModalSizeSynchronizationBehavior));

        public bool DisableBehavior
        {
            get { return (bool)GetValue(DisableBehaviorProperty); }
            set { SetValue(DisableBehaviorProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(AssociatedObject, nameof(AssociatedObject.Loaded), OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject == null || DisableBehavior)
            {
                return;
            }

            var grid = FindParentGrid();

            if (grid != null)
            {
                AssociatedObject.Width = grid.ActualWidth;
                AssociatedObject.Height = grid.ActualHeight;

                // Weak subscription, so the grid does not keep this behavior alive.
                WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(grid, nameof(grid.SizeChanged), OnGridSizeChanged);
            }
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time, so the queue never holds more than one
        /// item, and stops at the first Grid named "PrimaryModalGrid" or past the root. When no
        /// such grid exists, the last item read is the null parent, so the method returns null.
        /// </summary>
        private Grid FindParentGrid()
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            var parent = VisualTreeHelper.GetParent(AssociatedObject);
            queue.Enqueue(parent);

            Grid grid;

            do
            {
                var item = queue.Dequeue();

                var currentGrid = item as Grid;
                var isPrimaryModalGrid = currentGrid != null && currentGrid.Name == "PrimaryModalGrid";
                grid = item as Grid;

                if (!isPrimaryModalGrid && item != null)
                {
                    queue.Enqueue(VisualTreeHelper.GetParent(item));
                }
            } while (queue.Count != 0);

            return grid;
        }

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as Grid;

            // ReSharper disable once PossibleNullReferenceException
            AssociatedObject.Width = grid.ActualWidth;
            AssociatedObject.Height = grid.ActualHeight;
        }
    }
}
