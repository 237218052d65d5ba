// Stands in for the protection engine's cloud service (a plain in-memory stand-in).
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class CloudService : ICloudService
    {
        private bool _allowDataCollection = true;

        public event Action<bool> AllowDataCollectionChanged;

        public bool AllowDataCollection
        {
            get => _allowDataCollection;
            set
            {
                if (_allowDataCollection == value)
                {
                    return;
                }
                _allowDataCollection = value;
                AllowDataCollectionChanged?.Invoke(value);
            }
        }
    }
}
