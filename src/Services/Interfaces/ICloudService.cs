/*
 * Exposes the data collection consent flag and raises AllowDataCollectionChanged with its new
 * value.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface ICloudService
    {
        event Action<bool> AllowDataCollectionChanged;
        bool AllowDataCollection { get; set; }
    }
}
