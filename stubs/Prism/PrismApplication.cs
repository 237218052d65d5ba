// Small working replacement of Prism (stand-in for the outside library, not served here), written
// for this project from its callers in src (App.xaml.cs): the application base. OnStartup runs
// Initialize: the container is built, the framework services are registered (container, event
// aggregator, region manager, dialog service), then RegisterTypes; view models are resolved from
// the container; CreateShell's window (if any) gets the region manager, regions are updated, and
// OnInitialized shows it. The container builds its provider on the first Resolve, so RegisterTypes
// may already resolve services.
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension _containerExtension;
        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(_containerExtension);
            ConfigureViewModelLocator();
            RegisterTypes(_containerExtension);
            var shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocationProvider.AutoWireIfEmpty(shell);
                if (RegionManager.GetRegionManager(shell) == null)
                    RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                InitializeShell(shell);
            }
            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new ContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            if (containerRegistry is ContainerExtension container) container.RegisterRequiredTypes();
        }

        protected virtual void ConfigureViewModelLocator()
            => ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
        protected abstract Window CreateShell();
        protected virtual void InitializeShell(Window shell) => MainWindow = shell;
        protected virtual void OnInitialized() => MainWindow?.Show();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
    }
}
