// Stands in for the protection engine's scan service (a plain in-memory stand-in): a scan walks the
// files its type or custom paths name on a background task and finds the anti-malware test file.
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Core.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class ScanService : IScanService
    {
        public const string TestThreatName = "EICAR-Test-File";
        private const int BytesSearched = 64 * 1024;
        private const int ProgressInterval = 100;
        // The standard anti-malware (EICAR) test string, joined at run time so that no file of the
        // program holds it whole.
        private static readonly byte[] TestString = Encoding.ASCII.GetBytes(string.Concat(
            @"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!", "$H+H*"));

        private readonly object _lock = new();
        private readonly ScannerController _controller;
        private readonly HistoryService _history;
        private readonly ICleanService _cleanService;
        private readonly ILicenseService _licenseService;
        private readonly ILogger<ScanService> _logger;
        private readonly List<ScanThreatDetails> _threats = new();
        private readonly Stopwatch _clock = new();
        private readonly ManualResetEventSlim _running = new(true);
        private ScanState _state;
        private _ScanPhase _phase;
        private ScanParameters _parameters;
        private ScanDetails _details;
        private string _reportId;
        private CancellationTokenSource _cancel = new();
        private Task _scan = Task.CompletedTask;

        public ScanService(ScannerController controller, HistoryService history, ICleanService cleanService,
            ILicenseService licenseService, ILogger<ScanService> logger)
        {
            _controller = controller;
            _history = history;
            _cleanService = cleanService;
            _licenseService = licenseService;
            _logger = logger;
        }

        public event Action ScanStartedEvent;
        public event Action<ScanState> ScanStateChanged;
        public event Action<ScanProgressEvent> ScanProgressEvent;
        public event Action<ThreatDetectedEvent> ThreatDetectedEvent;

        public ScanParameters GetScanParameters(_ScanType scanType) => _controller.CreateScanParameters(scanType);

        /// <summary>Ignored while a scan runs.</summary>
        public void StartScan(ScanParameters parameters)
        {
            Task scan;
            lock (_lock)
            {
                if (_state is ScanState.ScanRunning or ScanState.PAUSING_FORCED)
                {
                    return;
                }

                _running.Set();
                _state = ScanState.ScanRunning;
                _parameters = parameters;
                _threats.Clear();
                _details = new ScanDetails();
                _reportId = Guid.NewGuid().ToString();
                _cancel = new CancellationTokenSource();
                CancellationToken token = _cancel.Token;
                _scan = scan = new Task(() => Run(parameters, token));
                _clock.Restart();
            }

            ScanStartedEvent?.Invoke();
            RaiseState(ScanState.ScanRunning);
            scan.Start();
        }

        /// <summary>The engine's forced pause of a running scan (PAUSING_FORCED): the scan waits until ResumeScan.</summary>
        public void PauseScan()
        {
            lock (_lock)
            {
                if (_state != ScanState.ScanRunning)
                {
                    return;
                }

                _running.Reset();
                _state = ScanState.PAUSING_FORCED;
            }

            RaiseState(ScanState.PAUSING_FORCED);
        }

        /// <summary>Goes on with a paused scan; ignored when none is paused.</summary>
        public void ResumeScan()
        {
            lock (_lock)
            {
                if (_state != ScanState.PAUSING_FORCED)
                {
                    return;
                }
            }

            RaiseState(ScanState.ScanRunning);
            _running.Set();
        }

        /// <summary>Cancels a running scan (it ends Stopped, with its report) and leaves the scanner idle.</summary>
        public async Task ShutdownAsync()
        {
            Task scan;
            lock (_lock)
            {
                _cancel.Cancel();
                scan = _scan;
            }

            await scan;
            lock (_lock)
            {
                if (_state == ScanState.INACTIVE)
                {
                    return;
                }
            }

            RaiseState(ScanState.INACTIVE);
        }

        public ScanState GetScanState()
        {
            lock (_lock)
            {
                return _state;
            }
        }

        public _ScanPhase GetScanPhase()
        {
            lock (_lock)
            {
                return _phase;
            }
        }

        public _ScanType GetScanType()
        {
            lock (_lock)
            {
                return _parameters?.ScanType ?? default;
            }
        }

        public ScanDetails GetScanDetails()
        {
            lock (_lock)
            {
                return _details == null ? new ScanDetails() : new ScanDetails
                {
                    NumThreatsDetected = _details.NumThreatsDetected,
                    NumObjectsScanned = _details.NumObjectsScanned,
                    ElapsedScanTimeMs = _clock.ElapsedMilliseconds
                };
            }
        }

        public ScanThreatDetails GetThreatDetails(uint id)
        {
            lock (_lock)
            {
                return id < _threats.Count ? _threats[(int)id] : null;
            }
        }

        public string GetIntermediateScanResults()
        {
            lock (_lock)
            {
                return _reportId == null ? null : HistoryService.ReportPath(_reportId);
            }
        }

        public bool AutoClean()
        {
            lock (_lock)
            {
                return _parameters?.AutoClean == true;
            }
        }

        private void Run(ScanParameters parameters, CancellationToken token)
        {
            ScanState result = ScanState.Finished;
            try
            {
                List<string> excluded = _controller.GetExclusionList()
                    .Where(e => e.ExclusionType is _ScanExclusionType.FILE or _ScanExclusionType.FOLDER)
                    .Select(e => e.Path.TrimEnd('\\', '/'))
                    .Append(CleanService.QuarantineFolder)
                    .ToList();
                foreach ((string root, _ScanPhase phase, int depth) in Targets(parameters))
                {
                    SetPhase(phase);
                    foreach (FileInfo file in Files(root, depth))
                    {
                        _running.Wait(token);
                        if (!excluded.Any(e => file.FullName.Equals(e, StringComparison.OrdinalIgnoreCase)
                            || file.FullName.StartsWith(e + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)))
                        {
                            ScanFile(file);
                        }
                    }
                }

                _running.Wait(token);
            }
            catch (OperationCanceledException)
            {
                result = ScanState.Stopped;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Scan failed");
                result = ScanState.Failed;
            }

            Finish(parameters, result);
        }

        /// <summary>
        /// A custom scan walks its paths in full; threat and quick scans walk the startup folder, then
        /// Downloads, the desktop and the temp folder: a threat scan two folders deep, a quick scan
        /// their top level only.
        /// </summary>
        private static IEnumerable<(string Root, _ScanPhase Phase, int Depth)> Targets(ScanParameters parameters)
        {
            if (parameters.ScanType == _ScanType.SCAN_TYPE_CUSTOM)
            {
                return parameters.GetCustomScanPaths().Select(path => (path, _ScanPhase.FileSystem, int.MaxValue));
            }

            int depth = parameters.ScanType == _ScanType.SCAN_TYPE_QUICK ? 0 : 2;
            return new[]
            {
                (Environment.GetFolderPath(Environment.SpecialFolder.Startup), _ScanPhase.StartupItems),
                (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), _ScanPhase.FileSystem),
                (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), _ScanPhase.FileSystem),
                (Path.GetTempPath(), _ScanPhase.FileSystem)
            }.Where(t => t.Item1 != "").Select(t => (t.Item1, t.Item2, depth));
        }

        private static IEnumerable<FileInfo> Files(string root, int depth)
        {
            if (File.Exists(root))
            {
                return new[] { new FileInfo(root) };
            }

            return Directory.Exists(root)
                ? new DirectoryInfo(root).EnumerateFiles("*", new EnumerationOptions
                {
                    RecurseSubdirectories = true,
                    MaxRecursionDepth = depth,
                    IgnoreInaccessible = true,
                    AttributesToSkip = FileAttributes.ReparsePoint
                })
                : Enumerable.Empty<FileInfo>();
        }

        private void ScanFile(FileInfo file)
        {
            bool isThreat = HoldsTestString(file);
            ScanThreatDetails threat = null;
            int scanned;
            lock (_lock)
            {
                scanned = ++_details.NumObjectsScanned;
                if (isThreat)
                {
                    threat = new ScanThreatDetails { ThreatName = TestThreatName, ObjectType = _ScanObjectType.FILE, ObjectName = file.FullName, TraceId = _threats.Count.ToString() };
                    _threats.Add(threat);
                    _details.NumThreatsDetected++;
                }
            }

            if (threat != null)
            {
                ThreatDetectedEvent?.Invoke(new ThreatDetectedEvent { ThreatName = threat.ThreatName });
            }

            if (scanned % ProgressInterval == 0)
            {
                ScanProgressEvent?.Invoke(new ScanProgressEvent { ScanPhase = GetScanPhase() });
            }
        }

        /// <summary>
        /// Whether the test string is in the file's first 64 KB; an unreadable file holds nothing. A file
        /// too short to hold it is not opened (pipes and sockets have no length, and opening a pipe waits).
        /// </summary>
        private static bool HoldsTestString(FileInfo file)
        {
            if (file.Length < TestString.Length)
            {
                return false;
            }

            try
            {
                using var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                var buffer = new byte[Math.Min(stream.Length, BytesSearched)];
                int read = stream.ReadAtLeast(buffer, buffer.Length, false);
                return buffer.AsSpan(0, read).IndexOf(TestString) >= 0;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        private void SetPhase(_ScanPhase phase)
        {
            lock (_lock)
            {
                _phase = phase;
            }

            ScanProgressEvent?.Invoke(new ScanProgressEvent { ScanPhase = phase });
        }

        /// <summary>Files the scan's report, then reports the end; an auto-clean scan then quarantines what it found.</summary>
        private void Finish(ScanParameters parameters, ScanState result)
        {
            _LicenseStateEnum licenseState = _licenseService.LicenseStatePremium;
            HistoryReport<ReportDetails> report;
            lock (_lock)
            {
                _clock.Stop();
                report = new HistoryReport<ReportDetails>
                {
                    FilePath = HistoryService.ReportPath(_reportId),
                    Type = _CCHistoryLogType.Scan,
                    ReportContent = new ReportDetails
                    {
                        Id = _reportId,
                        DetectionDateTime = DateTime.UtcNow,
                        ApplicationVersion = typeof(ScanService).Assembly.GetName().Version?.ToString(),
                        LicenseState = licenseState,
                        ClientType = _ClientType.CT_DEFAULT,
                        Os = RuntimeInformation.OSDescription,
                        Cpu = RuntimeInformation.ProcessArchitecture.ToString(),
                        LoggedOnUserName = Environment.UserName,
                        Detections = _threats.Count,
                        FilesDetected = _threats.Count,
                        SourceDetails = new ReportSourceDetails
                        {
                            ScanResult = result,
                            ScanDurationSecs = (int)_clock.Elapsed.TotalSeconds,
                            ObjectsScanned = _details.NumObjectsScanned,
                            ScanOptions = new ReportScanOptions
                            {
                                ScanType = parameters.ScanType,
                                ScanMemoryObjects = parameters.ScanMemory,
                                ScanStartupAndRegistry = parameters.ScanStartup || parameters.ScanRegistry,
                                ScanRookits = parameters.ScanRootkit,
                                ScanArchives = parameters.ScanArchives,
                                ScanFileSystem = true,
                                UseHeuristics = parameters.ScanExtra,
                                PupHandling = parameters.PupHandling,
                                PumHandling = parameters.PumHandling
                            }
                        },
                        Threats = _threats.Select((t, i) => new Threat
                        {
                            ThreatID = i,
                            ThreatName = t.ThreatName,
                            MainTrace = new ThreatTrace { ObjectType = t.ObjectType.ToString(), ObjectPath = t.ObjectName, ActionTaken = HistoryService.NoAction }
                        }).ToArray()
                    }
                };
            }

            _history.Add(report);
            _controller.RecordScan(DateTime.UtcNow);
            if (result == ScanState.Finished)
            {
                RaiseState(ScanState.Finished);
                if (parameters.AutoClean && report.ReportContent.Detections > 0)
                {
                    // Under the engine's own client type (the GUI's end at SCANNER_CLIENT), which the scan notifier announces.
                    _cleanService.QueueClean(_ClientType.ClientTypePro, "Scanner", report.FilePath);
                }
            }
            else
            {
                RaiseState(result);
            }
        }

        /// <summary>
        /// ScanState carries three vocabularies (see ScanState.cs) whose names for one change share a
        /// value, so a change is raised once and each caller reads it under its own name.
        /// </summary>
        private void RaiseState(ScanState state)
        {
            lock (_lock)
            {
                _state = state;
            }

            ScanStateChanged?.Invoke(state);
        }
    }
}
