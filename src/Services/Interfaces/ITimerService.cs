namespace PelvaZo.Services.Interfaces
{
    public interface ITimerService
    {
        /// <summary>Runs callback once after dueTime; disposing the result cancels it. name is the timer's name in logs.</summary>
        IDisposable CreateTimer(TimeSpan dueTime, Action callback, Action<Exception> onException = null, Action onCanceled = null, string name = null);
        IDisposable CreateTimer(TimeSpan dueTime, Action callback, string name);
        /// <summary>Runs callback every interval until the result is disposed.</summary>
        IDisposable CreateAutoResetTimer(TimeSpan interval, Action callback);
    }
}
