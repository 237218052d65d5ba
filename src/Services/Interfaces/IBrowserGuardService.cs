using PelvaZo.Data;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Keeps the browser guard detection counts reported by IMWACService.</summary>
    public interface IBrowserGuardService
    {
        BrowserGuardDetectionCount GetDetectionsCount(int days);
        int RemoveDetectionsCount(int days = 30);
    }
}
