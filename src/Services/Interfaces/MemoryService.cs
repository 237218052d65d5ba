/*
 * Starts a repeating trim timer when the main window closes and disposes it when the window opens.
 * The first trim comes ten minutes after the close.
 */
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using PelvaZo.Core.Events;
using Prism.Events;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// While the main window is closed and the program only sits in the tray, it compacts the heap
    /// and trims the working set now and then; an opened window stops it.
    /// </summary>
    public class MemoryService : IMemoryService
    {
        private static readonly TimeSpan TrimInterval = TimeSpan.FromMinutes(10);
        private readonly ITimerService _timerService;
        private readonly object _lock = new object();
        private IDisposable _trimTimer;

        public MemoryService(IEventAggregator eventAggregator, ITimerService timerService)
        {
            _timerService = timerService;
            // keepSubscriberReferenceAlive is true, so the aggregator holds this service and both
            // handlers stay subscribed.
            eventAggregator.GetEvent<MainWindowClosed>().Subscribe(StartTrimming, ThreadOption.PublisherThread, true);
            eventAggregator.GetEvent<MainWindowOpened>().Subscribe(StopTrimming, ThreadOption.PublisherThread, true);
        }

        private void StartTrimming()
        {
            lock (_lock)
            {
                // ??= keeps a second close event from starting a second timer.
                _trimTimer ??= _timerService.CreateAutoResetTimer(TrimInterval, Trim);
            }
        }

        private void StopTrimming()
        {
            lock (_lock)
            {
                _trimTimer?.Dispose();
                _trimTimer = null;
            }
        }

        private static void Trim()
        {
            // CompactOnce resets after the next full blocking collection, so it is set again
            // before every collection.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            // The collection is blocking and compacting, so the heap has shrunk before the working
            // set is trimmed.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
            GC.WaitForPendingFinalizers();
            if (OperatingSystem.IsWindows())
            {
                using var process = Process.GetCurrentProcess();
                // Passing -1 for both sizes asks Windows to remove as many pages as it can from
                // the working set.
                SetProcessWorkingSetSize(process.Handle, -1, -1);
            }
        }

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, nint minimumSize, nint maximumSize);
    }
}
