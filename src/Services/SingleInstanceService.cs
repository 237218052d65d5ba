using System.IO;
using System.Threading;
using System.IO.Pipes;
using System.Text;

namespace PelvaZo.Services
{
    /// <summary>
    /// Keeps one UI per user. The first instance owns a named mutex and serves a named pipe; a later
    /// instance sends its command line through the pipe and then exits. Command lines that arrive
    /// before NotifyInitializationCompleted are queued and raised afterwards, in order.
    /// </summary>
    public sealed class SingleInstanceService : IDisposable
    {
        private const string InstanceName = "PelvaZo.SingleInstance";
        private const int ConnectTimeoutMilliseconds = 5000;

        private readonly string _pipeName = $"{InstanceName}.{Environment.UserName}";
        private readonly object _sync = new();
        private readonly Queue<string> _pending = new();
        private readonly CancellationTokenSource _cancellation = new();
        private Mutex _mutex;
        private bool _ownsMutex;
        private bool _initialized;
        private bool _disposed;

        /// <summary>
        /// Raised on a pool thread with the full command line of a later instance.
        /// </summary>
        public event Action<string> ArgumentsReceived;

        /// <summary>
        /// Returns true when this is the first instance, which then listens for later ones. Returns
        /// false after handing this process's command line to the running instance. Throws
        /// InvalidOperationException when the running instance does not take the connection.
        /// </summary>
        public bool CreateServerOrStartListen()
        {
            _mutex = new Mutex(true, $@"Local\{_pipeName}", out _ownsMutex);
            if (_ownsMutex)
            {
                _ = ListenAsync(_cancellation.Token);
                return true;
            }

            SendToServer(Environment.CommandLine);
            return false;
        }

        public void NotifyInitializationCompleted()
        {
            string[] pending;
            lock (_sync)
            {
                _initialized = true;
                pending = _pending.ToArray();
                _pending.Clear();
            }

            foreach (var commandLine in pending)
            {
                ArgumentsReceived?.Invoke(commandLine);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }

            _cancellation.Cancel();
            if (_ownsMutex)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Released from another thread than the one that took it; closing it below
                    // frees it as well.
                }
            }

            _mutex?.Dispose();
            _cancellation.Dispose();
        }

        private void SendToServer(string commandLine)
        {
            try
            {
                using var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly);
                client.Connect(ConnectTimeoutMilliseconds);
                byte[] data = Encoding.UTF8.GetBytes(commandLine ?? string.Empty);
                client.Write(data, 0, data.Length);
                client.Flush();
            }
            catch (Exception ex) when (ex is TimeoutException or IOException)
            {
                throw new InvalidOperationException("The running instance did not accept the command line.", ex);
            }
        }

        private async Task ListenAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                    await server.WaitForConnectionAsync(token).ConfigureAwait(false);
                    using var reader = new StreamReader(server, Encoding.UTF8);
                    Receive(await reader.ReadToEndAsync(token).ConfigureAwait(false));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                    // A client that breaks off is dropped; the next one gets a fresh pipe.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private void Receive(string commandLine)
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                if (!_initialized)
                {
                    _pending.Enqueue(commandLine);
                    return;
                }
            }

            ArgumentsReceived?.Invoke(commandLine);
        }
    }
}
