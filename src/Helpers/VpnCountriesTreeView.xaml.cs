/*
 * A VPN country tree in which a single click anywhere on a parent row toggles that row's expansion
 * and selects it. Double clicks are swallowed, and each non-null selection is mirrored into the
 * bindable SelectedItem_ property. When the tree's height drops to zero, every country collapses
 * and a flag resets, so the next time it gains height the selected country is expanded and
 * scrolled into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PelvaZo.Helpers
{
    public class VPNTreeView : TreeView
    {
        /// <summary>
        /// True once the selected country has been revealed for the current visible period; cleared
        /// when the height reaches zero.
        /// </summary>
        private bool _isAlreadyExpanded;

        public VPNTreeView()
        {
            SelectedItemChanged += TreeView_SelectedItemChanged;
            PreviewMouseDown += TreeView_PreviewMouseDown;
            SizeChanged += TreeView_SizeChanged;
        }

        private void TreeView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height == 0)
            {
                // Every item is cast to CountryModel, so any other item type throws
                // InvalidCastException. Items without a generated container give null and are
                // skipped.
                foreach (PelvaZo.Core.Models.VPN.CountryModel country in this.Items)
                {
                    TreeViewItem treeViewItem = ItemContainerGenerator.ContainerFromItem(country) as TreeViewItem;

                    if (treeViewItem != null)
                        treeViewItem.IsExpanded = false;
                }

                _isAlreadyExpanded = false;
            }

            // Heights greater than 0 and up to 1 neither collapse nor reveal anything.
            if (e.NewSize.Height > 1 && !_isAlreadyExpanded)
            {
                _isAlreadyExpanded = true;

                foreach (PelvaZo.Core.Models.VPN.CountryModel country in this.Items)
                {
                    if (country.IsSelected)
                    {
                        TreeViewItem treeViewItem = ItemContainerGenerator.ContainerFromItem(country) as TreeViewItem;
                        if (treeViewItem != null)
                        {
                            // BringIntoView toggles expansion, so a country collapsed by the
                            // zero-height pass is expanded here.
                            BringIntoView(treeViewItem);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// TreeView.SelectedItem cannot be set, so this property gives bindings a target. It is
        /// only ever assigned non-null values, so clearing the selection leaves the last value in
        /// place.
        /// </summary>
        public static readonly DependencyProperty SelectedItem_Property = DependencyProperty.Register(
            "SelectedItem_", typeof(object), typeof(VPNTreeView), new UIPropertyMetadata(null));

        public object SelectedItem_
        {
            get { return GetValue(SelectedItem_Property); }
            set { SetValue(SelectedItem_Property, value); }
        }
        
        private void TreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops double clicks from reaching the items, so a row is
            // not toggled twice.
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
                return;
            }

            TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

            // Only items with children are toggled here; leaf items keep the default selection
            // behaviour. A click on the item's own expander arrow is left to the arrow, which
            // toggles it too.
            if (treeViewItem != null && treeViewItem.Items.Count > 0
                && (VisualUpwardSearch<ToggleButton>(e.OriginalSource as DependencyObject) as ToggleButton)?.TemplatedParent != treeViewItem)
            {
                BringIntoView(treeViewItem);
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (SelectedItem != null)
            {
                SelectedItem_ = SelectedItem;
            }
        }

        private static void BringIntoView(TreeViewItem treeViewItem)
        {
            treeViewItem.Focus();
            treeViewItem.IsSelected = true;
            // Toggles rather than expands, so each click alternates between open and closed.
            treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
            treeViewItem.BringIntoView();

            // Ensuring the treeview is visible when we expand a treeview item
            if (treeViewItem.IsExpanded)
            {
                // Estimates the expanded height as the row's height times (children + 1), assuming
                // child rows are as tall as the row, whose ActualHeight still reflects the layout
                // from before the toggle. For example, a 30-unit row with 4 children gives 150.
                double height = treeViewItem.ActualHeight + treeViewItem.ActualHeight * treeViewItem.Items.Count;

                // bringing the treeview item along with all of its child items into view
                Rect rect = new Rect(0,0, treeViewItem.ActualWidth, height);
                treeViewItem.BringIntoView(rect);
            }
        }

        /// <summary>
        /// Walks visual parents until it reaches an element of exactly type T; subclasses do not
        /// match. Returns null at the root, and callers cast the result.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }
    }
}
