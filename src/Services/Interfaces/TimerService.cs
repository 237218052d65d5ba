/*
 * Wraps each one-shot or repeating timer in a TimerHandle, which the service keeps in _active
 * until the timer ends. A one-shot timer ends exactly once, either by firing or by Dispose, and
 * the lock on _active decides which of the two wins, so its callback and onCanceled never both
 * run. Callback errors go to onException or to the log, and they do not stop a repeating timer.
 */
using System.Threading;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Thread-pool timers. Pending and repeating timers are held here, so one whose handle the
    /// caller drops still fires.
    /// </summary>
    public class TimerService : ITimerService
    {
        // System.Threading.Timer takes at most 0xFFFFFFFE milliseconds (about 49 days).
        private static readonly TimeSpan MaxDueTime = TimeSpan.FromMilliseconds(uint.MaxValue - 1.0);

        /// <summary>
        /// The strong references keep live handles and their timers from being collected. The set
        /// is also the lock for every handle's _done.
        /// </summary>
        private readonly HashSet<TimerHandle> _active = new();
        private readonly ILogger _logger;

        public TimerService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<TimerService>();
        }

        public IDisposable CreateTimer(TimeSpan dueTime, Action callback, Action<Exception> onException = null, Action onCanceled = null, string name = null) =>
            new TimerHandle(this, dueTime, Timeout.InfiniteTimeSpan, callback, onException, onCanceled, name);

        public IDisposable CreateTimer(TimeSpan dueTime, Action callback, string name) =>
            new TimerHandle(this, dueTime, Timeout.InfiniteTimeSpan, callback, null, null, name);

        public IDisposable CreateAutoResetTimer(TimeSpan interval, Action callback) =>
            new TimerHandle(this, interval, interval, callback, null, null, null);

        /// <summary>
        /// A negative time becomes zero, so the timer fires at once. Anything past MaxDueTime waits
        /// MaxDueTime.
        /// </summary>
        private static TimeSpan Clamp(TimeSpan time) => time < TimeSpan.Zero ? TimeSpan.Zero : time > MaxDueTime ? MaxDueTime : time;

        private sealed class TimerHandle : IDisposable
        {
            private readonly TimerService _owner;
            private readonly Timer _timer;
            private readonly bool _repeating;
            private readonly Action _callback;
            private readonly Action<Exception> _onException;
            private readonly Action _onCanceled;
            private readonly string _name;
            private bool _done;

            public TimerHandle(TimerService owner, TimeSpan dueTime, TimeSpan period, Action callback, Action<Exception> onException, Action onCanceled, string name)
            {
                _owner = owner;
                _repeating = period != Timeout.InfiniteTimeSpan;
                _callback = callback;
                _onException = onException;
                _onCanceled = onCanceled;
                _name = name;
                // The timer is created stopped and started only after the handle is in _active.
                // This way even a zero due time cannot fire and remove the handle before it was
                // added.
                _timer = new Timer(_ => Fire(), null, Timeout.Infinite, Timeout.Infinite);
                lock (_owner._active)
                {
                    _owner._active.Add(this);
                }

                _timer.Change(Clamp(dueTime), _repeating ? Clamp(period) : Timeout.InfiniteTimeSpan);
            }

            public void Dispose()
            {
                if (!Finish())
                {
                    return;
                }

                // onCanceled runs on the disposing thread, and only when Dispose ended a one-shot
                // timer before it fired.
                if (!_repeating)
                {
                    _onCanceled?.Invoke();
                }
            }

            private void Fire()
            {
                // A one-shot timer ends before its callback runs, so a Dispose racing the tick
                // either cancels it or returns false. Repeating timers skip this step and keep
                // ticking until Dispose.
                if (!_repeating && !Finish())
                {
                    return;
                }

                try
                {
                    _callback();
                }
                catch (Exception ex)
                {
                    if (_onException == null)
                    {
                        // Without a name, the log uses the callback's method name.
                        _owner._logger.LogError(ex, "Timer {Name} failed", _name ?? _callback.Method.Name);
                    }
                    else
                    {
                        _onException(ex);
                    }
                }
            }

            // Ends the timer once: false when it had already fired (one-shot) or been disposed.
            private bool Finish()
            {
                lock (_owner._active)
                {
                    if (_done)
                    {
                        return false;
                    }

                    _done = true;
                    _owner._active.Remove(this);
                }

                // This runs outside the lock. For a one-shot timer it disposes the Timer from
                // inside that Timer's own callback.
                _timer.Dispose();
                return true;
            }
        }
    }
}
