namespace PelvaZo.Services.Interfaces
{
    public interface ITimerService
    {
        /// <summary>Runs callback once after dueTime; disposing the result cancels it. propertyName names the timer in logs.</summary>
        IDisposable CreateTimer(TimeSpan dueTime, Action callback, Action<Exception> onException = null, Action onCanceled = null, string propertyName = null);
        IDisposable CreateTimer(TimeSpan dueTime, Action callback, string name);
        /// <summary>Runs callback every interval until the result is disposed.</summary>
        IDisposable CreateAutoResetTimer(TimeSpan interval, Action callback);
    }
}
