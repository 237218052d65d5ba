// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: regions and navigation between named views. This file
// touches no WPF type, so a region made in code (new Region("Name") added to
// IRegionManager.Regions) can be navigated without WPF; RegionManager.Wpf.cs hosts regions in XAML.
// A region shows one active view at a time. Navigation reuses a view of the region whose
// INavigationAware (view or DataContext) accepts the context, else resolves the view registered
// under the target name; a view whose IRegionMemberLifetime.KeepAlive is false leaves the region
// when it is deactivated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegion region, string target, NavigationParameters parameters = null)
        {
            Region = region;
            Target = target;
            Uri = target == null ? null : new Uri(target, UriKind.RelativeOrAbsolute);
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegion Region { get; }
        public string Target { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error) : this(context, false) => Error = error;

        public NavigationContext Context { get; }
        public bool? Result { get; }
        public Exception Error { get; }
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        IRegionManager RegionManager { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        void Remove(object view);
        void RemoveAll();
        void Activate(object view);
        void Deactivate(object view);
        void RequestNavigate(string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        void Add(string regionName, IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
        void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    internal sealed class ViewsCollection : IViewsCollection
    {
        private readonly List<object> _items;
        public ViewsCollection(List<object> items) => _items = items;
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public bool Contains(object value) => _items.Contains(value);

        // A snapshot, so callers may change the region while they walk its views.
        public IEnumerator<object> GetEnumerator() => ((IEnumerable<object>)_items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Unlike Prism, whose views collections raise Add and Remove events for the views
        /// concerned, this stub only ever raises Reset, so listeners must re-read the whole
        /// collection.
        /// </summary>
        public void RaiseReset() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public class Region : IRegion
    {
        private readonly List<object> _views = new();
        private readonly List<object> _active = new();
        private readonly Dictionary<object, string> _names = new(ReferenceEqualityComparer.Instance);
        private readonly ViewsCollection _viewsCollection;
        private readonly ViewsCollection _activeCollection;

        public Region()
        {
            _viewsCollection = new ViewsCollection(_views);
            _activeCollection = new ViewsCollection(_active);
        }

        public Region(string name) : this() => Name = name;

        public string Name { get; set; }
        public IViewsCollection Views => _viewsCollection;
        public IViewsCollection ActiveViews => _activeCollection;
        public IRegionManager RegionManager { get; set; }

        public IRegionManager Add(object view) => Add(view, null);

        public IRegionManager Add(object view, string viewName)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            // Adding a view that is already in the region is silently ignored here, while Prism
            // throws an InvalidOperationException.
            if (!_views.Contains(view))
            {
                _views.Add(view);
                if (viewName != null) _names[view] = viewName;
                _viewsCollection.RaiseReset();
            }
            return RegionManager;
        }

        public void Remove(object view)
        {
            // A view that is not in the region is ignored here, while Prism's Region.Remove throws
            // an ArgumentException.
            if (_active.Remove(view)) _activeCollection.RaiseReset();
            _names.Remove(view);
            if (_views.Remove(view)) _viewsCollection.RaiseReset();
        }

        public void RemoveAll()
        {
            foreach (var view in _views.ToArray()) Remove(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", nameof(view));
            // Unlike Prism's plain Region, which can keep several active views, activating a view
            // here deactivates all the others, as Prism's SingleActiveRegion does.
            if (_active.Count == 1 && _active[0] == view) return;
            var previous = _active.Where(v => v != view).ToList();
            _active.Clear();
            _active.Add(view);
            _activeCollection.RaiseReset();
            foreach (var old in previous) DropIfNotKeptAlive(old);
        }

        public void Deactivate(object view)
        {
            // A view that is not active returns silently here, whereas Prism throws when the view
            // is not in the region.
            if (!_active.Remove(view)) return;
            _activeCollection.RaiseReset();
            DropIfNotKeptAlive(view);
        }

        /// <summary>
        /// Unlike Prism, there is no navigation journal and no IConfirmNavigationRequest step, and
        /// the whole navigation runs synchronously before the callback.
        /// </summary>
        public void RequestNavigate(string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(this, target, navigationParameters);
            NavigationResult result;
            try
            {
                foreach (var active in _active.ToArray()) Notify(active, n => n.OnNavigatedFrom(context));
                var view = FindTarget(context);
                if (view == null)
                {
                    var container = (RegionManager as RegionManager)?.Container
                        ?? throw new InvalidOperationException($"Region '{Name}' has no region manager with a container to create '{target}'.");
                    view = container.Resolve(typeof(object), target);
                    ViewModelLocationProvider.AutoWireIfEmpty(view);
                    Add(view, target);
                }
                Activate(view);
                Notify(view, n => n.OnNavigatedTo(context));
                result = new NavigationResult(context, true);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"Navigation of region '{Name}' to '{target}' failed: {e}");
                result = new NavigationResult(context, e);
            }
            navigationCallback?.Invoke(result);
        }

        private object FindTarget(NavigationContext context)
        {
            foreach (var view in _views.ToArray())
            {
                // The full target string is matched, so a query part such as "View?id=1" is
                // neither stripped nor parsed into Parameters, unlike Prism.
                var matches = _names.TryGetValue(view, out var name) ? name == context.Target : view.GetType().Name == context.Target;
                if (!matches) continue;
                var accepted = true;
                Notify(view, n => accepted &= n.IsNavigationTarget(context));
                if (accepted) return view;
            }
            return null;
        }

        private void DropIfNotKeptAlive(object view)
        {
            var keepAlive = true;
            if (view is IRegionMemberLifetime own) keepAlive &= own.KeepAlive;
            if (DataContextOf(view) is IRegionMemberLifetime viewModel) keepAlive &= viewModel.KeepAlive;
            if (!keepAlive) Remove(view);
        }

        // Calls the action on the view and on its DataContext when they implement INavigationAware.
        private static void Notify(object view, Action<INavigationAware> action)
            => Prism.Common.MvvmHelpers.ViewAndViewModelAction(view, action);

        // The view's DataContext, read by reflection so that no WPF type is needed here.
        internal static object DataContextOf(object view)
            => view?.GetType().GetProperty("DataContext", BindingFlags.Public | BindingFlags.Instance)?.GetValue(view);
    }

    public class RegionCollection : IRegionCollection
    {
        private readonly List<IRegion> _regions = new();
        private readonly IRegionManager _owner;
        public RegionCollection(IRegionManager owner) => _owner = owner;

        public IRegion this[string regionName]
            => Find(regionName) ?? throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");

        public void Add(IRegion region)
        {
            if (region?.Name == null) throw new ArgumentException("A region needs a name.", nameof(region));
            lock (_regions)
            {
                if (Find(region.Name) != null) throw new ArgumentException($"Region '{region.Name}' is already registered.", nameof(region));
                _regions.Add(region);
            }
            region.RegionManager = _owner;
        }

        public void Add(string regionName, IRegion region)
        {
            region.Name ??= regionName;
            Add(region);
        }

        public bool Remove(string regionName)
        {
            IRegion region;
            lock (_regions)
            {
                region = Find(regionName);
                if (region == null) return false;
                _regions.Remove(region);
            }
            region.RegionManager = null;
            return true;
        }

        public bool ContainsRegionWithName(string regionName) => Find(regionName) != null;

        public IEnumerator<IRegion> GetEnumerator()
        {
            lock (_regions) return ((IEnumerable<IRegion>)_regions.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private IRegion Find(string name)
        {
            lock (_regions) return _regions.FirstOrDefault(r => r.Name == name);
        }
    }

    public partial class RegionManager : IRegionManager
    {
        public RegionManager() : this(null) { }

        public RegionManager(IContainerProvider container)
        {
            Container = container;
            Regions = new RegionCollection(this);
        }

        public IContainerProvider Container { get; }

        public IRegionCollection Regions { get; }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, null, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, string target, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, target, null, navigationParameters);

        public void RequestNavigate(string regionName, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            if (Regions.ContainsRegionWithName(regionName))
            {
                Regions[regionName].RequestNavigate(target, navigationCallback, navigationParameters);
                return;
            }
            var error = new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");
            Trace.WriteLine(error.Message);
            navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null, target, navigationParameters), error));
        }
    }
}
