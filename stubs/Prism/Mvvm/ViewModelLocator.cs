// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: view-model auto-wiring by name. A view
// `X.Views.FooView` (or `X.Views.Foo`) gets `X.ViewModels.FooViewModel` from the same assembly,
// unless a mapping was registered. ViewModelLocationProvider touches no WPF type, so registration
// and navigation code can run without WPF; ViewModelLocator is the XAML attached property.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        private static readonly ConcurrentDictionary<Type, Type> Mappings = new();
        private static Func<Type, object> _factory = Activator.CreateInstance;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory)
            => _factory = factory ?? throw new ArgumentNullException(nameof(factory));

        public static void Register<TView, TViewModel>() => Register(typeof(TView), typeof(TViewModel));
        public static void Register(Type viewType, Type viewModelType) => Mappings[viewType] = viewModelType;

        public static Type GetViewModelType(Type viewType)
        {
            if (Mappings.TryGetValue(viewType, out var mapped)) return mapped;
            var name = viewType.FullName;
            if (name == null || !name.Contains(".Views.")) return null;
            var index = name.IndexOf(".Views.", StringComparison.Ordinal);
            name = name.Substring(0, index) + ".ViewModels." + name.Substring(index + ".Views.".Length);
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        // Resolves the view model of the view and hands it to setDataContext; false if none is found.
        public static bool AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var viewModelType = view == null ? null : GetViewModelType(view.GetType());
            if (viewModelType == null) return false;
            setDataContext(view, _factory(viewModelType));
            return true;
        }

        // Wires a view whose DataContext property is still empty (used for views created by
        // navigation and dialogs). Works by reflection, so it needs no WPF type.
        public static void AutoWireIfEmpty(object view)
        {
            var property = view?.GetType().GetProperty("DataContext", BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite || property.GetValue(view) != null) return;
            AutoWireViewModelChanged(view, (v, vm) => property.SetValue(v, vm));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);
        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is true && d is FrameworkElement element)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(element, (v, vm) => ((FrameworkElement)v).DataContext = vm);
            }
        }
    }
}
