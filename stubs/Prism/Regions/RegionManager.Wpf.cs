// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: the XAML side of regions. An element with the attached
// RegionName becomes a region of the first IRegionManager found on it or its ancestors (attached
// RegionManager). Elements that cannot find one yet are kept and retried by UpdateRegions, when a
// RegionManager is attached, when the element loads, and after a view is shown in a region. A
// ContentControl shows the region's active view as its Content; an ItemsControl lists its views.
// A new element with a region name already in use replaces that (stale) region.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Prism.Regions
{
    public partial class RegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

        private static readonly List<WeakReference<DependencyObject>> PendingHosts = new();
        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);
        public static IRegionManager GetRegionManager(DependencyObject target) => (IRegionManager)target.GetValue(RegionManagerProperty);
        public static void SetRegionManager(DependencyObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        public static void UpdateRegions()
        {
            WeakReference<DependencyObject>[] pending;
            lock (PendingHosts) pending = PendingHosts.ToArray();
            foreach (var reference in pending)
            {
                if (reference.TryGetTarget(out var host) && !TryCreateRegion(host)) continue;
                lock (PendingHosts) PendingHosts.Remove(reference);
            }
        }

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null) return;
            lock (PendingHosts) PendingHosts.Add(new WeakReference<DependencyObject>(host));
            if (host is FrameworkElement element) element.Loaded += (_, _) => UpdateRegions();
            UpdateRegions();
        }

        private static void OnRegionManagerChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null) UpdateRegions();
        }

        private static bool TryCreateRegion(DependencyObject host)
        {
            var name = GetRegionName(host);
            if (string.IsNullOrEmpty(name)) return true;
            var manager = FindRegionManager(host);
            if (manager == null) return false;
            var region = new Region(name);
            switch (host)
            {
                case ContentControl contentControl:
                    region.ActiveViews.CollectionChanged += (_, _) => OnUiThread(contentControl,
                        () => contentControl.Content = region.ActiveViews.FirstOrDefault());
                    break;
                case ItemsControl itemsControl:
                    itemsControl.ItemsSource = region.Views;
                    break;
                default:
                    throw new InvalidOperationException($"Region '{name}' is on a {host.GetType().Name}; only ContentControl and ItemsControl can host regions.");
            }
            manager.Regions.Remove(name);
            manager.Regions.Add(region);
            // A view just shown may itself declare regions that can now find their manager.
            region.ActiveViews.CollectionChanged += (_, _) => UpdateRegions();
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            while (element != null)
            {
                var manager = GetRegionManager(element);
                if (manager != null) return manager;
                element = LogicalTreeHelper.GetParent(element)
                    ?? (element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }

        private static void OnUiThread(DispatcherObject target, Action action)
        {
            if (target.CheckAccess()) action();
            else target.Dispatcher.Invoke(action);
        }
    }
}
