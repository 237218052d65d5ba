using PelvaZo.Extensions;
using Prism.Ioc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvaZo.Tests
{
    /// <summary>
    /// The program's container, built with the program's own registrations, on a database file of
    /// its own (or on databasePath, to stand for a restart on another container's database).
    /// </summary>
    public sealed class TestContainer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pelvazo-tests", Guid.NewGuid().ToString("N"));

        public TestContainer(Action<IContainerRegistry> replace = null, string databasePath = null)
        {
            Directory.CreateDirectory(_folder);
            DatabasePath = databasePath ?? Path.Combine(_folder, "test.db");
            Environment.SetEnvironmentVariable("PELVAZO_DB_PATH", DatabasePath);
            Environment.SetEnvironmentVariable("PELVAZO_LOG_PATH", _folder);
            // A new container stands for a new start of the program: no password entered yet.
            UICommon.TamperProtectionUtils.ProtectionActivationDateTime = DateTime.MinValue;
            Container = new ContainerExtension().RegisterRequiredTypes();
            Container.RegisterServices();
            Container.RegisterViews();
            replace?.Invoke(Container);
        }

        public ContainerExtension Container { get; }

        public string DatabasePath { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        public void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
