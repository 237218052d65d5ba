// Stands in for the protection engine's cloud service (a plain stand-in whose setting is kept in the engine store).
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class CloudService : ICloudService
    {
        private readonly EngineStore _store;
        private readonly Kept _state;

        public CloudService(EngineStore store)
        {
            _store = store;
            _state = store.Load<Kept>(nameof(CloudService));
        }

        public event Action<bool> AllowDataCollectionChanged;

        public bool AllowDataCollection
        {
            get => _state.AllowDataCollection;
            set
            {
                if (_state.AllowDataCollection == value)
                {
                    return;
                }
                _state.AllowDataCollection = value;
                _store.Save(nameof(CloudService), _state);
                AllowDataCollectionChanged?.Invoke(value);
            }
        }

        /// <summary>What the engine keeps, with the default of a fresh install.</summary>
        private class Kept
        {
            public bool AllowDataCollection = true;
        }
    }
}
