namespace PelvaZo.Services.Interfaces
{
    /// <summary>The notification area icon and the tray notifications; created at start, disposed at exit.</summary>
    public interface ITrayService : IDisposable
    {
    }
}
