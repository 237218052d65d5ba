// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src: the container interfaces and one container over
// Microsoft.Extensions.DependencyInjection. Registrations collect into a ServiceCollection; the
// provider is built on the first Resolve. Registrations made after that go into a small table that
// is consulted first (nothing already created is rebuilt). A concrete class that was never
// registered is created with ActivatorUtilities, its constructor arguments resolved the same way.
// Named registrations (views for navigation and dialogs) map a name to a type.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory);
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public class ContainerExtension : IContainerExtension, IServiceProvider, IServiceProviderIsService
    {
        private readonly ServiceCollection _services = new();
        /// <summary>
        /// Names map straight to a type, with no service type in the key: registering one name
        /// again for another service type overwrites it, unlike Prism's containers, which key named
        /// registrations by service type and name.
        /// </summary>
        private readonly Dictionary<string, Type> _named = new();
        private readonly Dictionary<Type, Func<object>> _late = new();
        private readonly object _lock = new();
        private ServiceProvider _provider;

        public ContainerExtension()
        {
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
            RegisterInstance(typeof(IContainerExtension), this);
        }

        // Registers what the framework itself provides (PrismApplication calls this; tests may too).
        public ContainerExtension RegisterRequiredTypes()
        {
            RegisterSingleton(typeof(Events.IEventAggregator), typeof(Events.EventAggregator));
            RegisterSingleton(typeof(Regions.IRegionManager), typeof(Regions.RegionManager));
            RegisterSingleton(typeof(Services.Dialogs.IDialogService), typeof(Services.Dialogs.DialogService));
            return this;
        }

        // The ServiceCollection, for Microsoft.Extensions.DependencyInjection helpers such as
        // AddLogging or AddDbContext; read-only once the provider is built.
        public IServiceCollection Services => _services;

        public IContainerRegistry RegisterInstance(Type type, object instance)
            => Add(type, ServiceDescriptor.Singleton(type, instance), () => instance);

        public IContainerRegistry RegisterSingleton(Type from, Type to) => RegisterSingleton(from, _ => Create(to));
        public IContainerRegistry Register(Type from, Type to) => Register(from, _ => Create(to));

        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factory)
            => Add(type, ServiceDescriptor.Transient(type, _ => factory(this)), () => factory(this));

        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factory)
        {
            var instance = new Lazy<object>(() => factory(this));
            return Add(type, ServiceDescriptor.Singleton(type, _ => factory(this)), () => instance.Value);
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            lock (_lock) _named[name] = to;
            return this;
        }

        public bool IsRegistered(Type type)
        {
            lock (_lock) return _late.ContainsKey(type) || _services.Any(d => d.ServiceType == type);
        }

        public bool IsRegistered(Type type, string name)
        {
            // This gives true whenever the name's type can be assigned to the asked type, even if
            // that name was registered for another service type.
            lock (_lock) return _named.TryGetValue(name, out var to) && type.IsAssignableFrom(to);
        }

        /// <summary>
        /// Prism wraps a failed resolve in ContainerResolutionException; this stub throws
        /// InvalidOperationException instead, here when GetService gives null, for example for an
        /// interface that was never registered.
        /// </summary>
        public object Resolve(Type type)
            => GetService(type) ?? throw new InvalidOperationException($"No registration for {type.FullName}, and it cannot be created.");

        /// <summary>
        /// The asked type is not matched against the named registration: the name's type is
        /// resolved, and the cast to the asked type is left to the caller, such as the
        /// Resolve&lt;T&gt; extension.
        /// </summary>
        public object Resolve(Type type, string name)
        {
            Type to;
            lock (_lock)
            {
                if (!_named.TryGetValue(name, out to)) throw new InvalidOperationException($"Nothing is registered under the name '{name}'.");
            }
            return Resolve(to);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IServiceProviderIsService)) return this;
            Func<object> late;
            lock (_lock) _late.TryGetValue(serviceType, out late);
            if (late != null) return late();
            var service = Provider().GetService(serviceType);
            return service ?? (IsCreatable(serviceType) ? Create(serviceType) : null);
        }

        public bool IsService(Type serviceType)
        {
            if (IsRegistered(serviceType) || IsCreatable(serviceType)) return true;
            return Provider().GetService<IServiceProviderIsService>()?.IsService(serviceType) == true;
        }

        private static bool IsCreatable(Type type) => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && !type.IsArray
               && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        private ServiceProvider Provider()
        {
            lock (_lock)
            {
                if (_provider == null)
                {
                    _provider = _services.BuildServiceProvider();
                    _services.MakeReadOnly();
                }
                return _provider;
            }
        }

        private object Create(Type type) => ActivatorUtilities.CreateInstance(this, type);

        private IContainerRegistry Add(Type type, ServiceDescriptor descriptor, Func<object> late)
        {
            lock (_lock)
            {
                if (_provider == null) ((IServiceCollection)_services).Add(descriptor);
                else _late[type] = late;
            }
            return this;
        }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
    }

    public static class IContainerRegistryExtensions
    {
        public static bool IsRegistered<T>(this IContainerRegistry registry) => registry.IsRegistered(typeof(T));
        public static bool IsRegistered<T>(this IContainerRegistry registry, string name) => registry.IsRegistered(typeof(T), name);

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry, Func<IContainerProvider, object> factory)
            => registry.RegisterSingleton(typeof(T), factory);

        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry, Func<IContainerProvider, object> factory)
            => registry.Register(typeof(T), factory);

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry, string name) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo), name);

        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            Mvvm.ViewModelLocationProvider.Register<TView, TViewModel>();
            return registry.RegisterForNavigation<TView>(name);
        }

        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static IContainerRegistry RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TViewModel : Services.Dialogs.IDialogAware
        {
            Mvvm.ViewModelLocationProvider.Register<TView, TViewModel>();
            return registry.RegisterDialog<TView>(name);
        }

        public static IContainerRegistry RegisterDialogWindow<TWindow>(this IContainerRegistry registry)
            where TWindow : Services.Dialogs.IDialogWindow => registry.Register(typeof(Services.Dialogs.IDialogWindow), typeof(TWindow));

        // The Microsoft.Extensions.DependencyInjection collection behind the registry.
        public static IServiceCollection GetServiceCollection(this IContainerRegistry registry)
            => (registry as ContainerExtension)?.Services ?? throw new NotSupportedException("The registry is not a ContainerExtension.");
    }
}
