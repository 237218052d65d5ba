/*
 * Drives the update dialog through a state machine exposed as State, from checking through
 * download and install to completion, failure or a required UI restart. Starting a check resets
 * the package list and download count, and the update service's callbacks then fill them.
 * Available packages are collected, successful downloads are counted, and progress callbacks move
 * State and Progress. A UI component update starts a one-second timer that counts RestartCountdown
 * down and restarts the UI at zero. Navigation options can skip the check and show the
 * pending-restart or fully-updated state directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// ViewModel that handles the downloading and installing of Program Updates.
    /// </summary>
    public class CheckForUpdatesViewModel : BindableBase, INavigationAware
    {
        //Services
        private readonly IEventAggregator _eventAggregator;
        private readonly IScanService _scanService;
        private readonly IUpdateService _updateService;
        private readonly ITelemetryService _telemetryService;
        private readonly ICleanService _cleanService;
        private readonly IMBAMService _solsalixService;
        private readonly IOSFacilities _osFacilities;
        /// <summary>
        /// Captured when the view model is constructed, so the timer-driven restart can publish the
        /// close event on that original context. The restart runs on a thread-pool thread.
        /// </summary>
        private readonly System.Threading.SynchronizationContext _mainThreadContext = System.Threading.SynchronizationContext.Current;

        //Delegate Commands
        private DelegateCommand<string> _startUpdateCommand;
        private DelegateCommand<string> _closeCommand;
        private DelegateCommand<string> _installNowCommand;
        private DelegateCommand _restartUICommand;
        private DelegateCommand<string> _supportCommand;
        private DelegateCommand<string> _restartComputerCommand;

        //Private Members
        private CheckForUpdatesState _state;
        private int _progress;
        /// <summary>
        /// Package types reported as available in the current check. Its count is the divisor for
        /// download progress, and it decides the final state on completion.
        /// </summary>
        private readonly List<_UpdatePackageType> _packages = new List<_UpdatePackageType>();
        /// <summary>
        /// Number of packages whose download succeeded in the current check; failed downloads are
        /// not counted.
        /// </summary>
        private int _packagesDownloaded;
        private int _restartCountdown;
        private readonly Timer _restartTimer;

        #region Constructor

        public CheckForUpdatesViewModel(
            IEventAggregator eventAggregator, 
            IScanService scanService, 
            IUpdateService updateService,
            ITelemetryService telemetryService,
            ICleanService cleanService,
            IMBAMService solsalixService,
            IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _scanService = scanService;
            _updateService = updateService;
            _telemetryService = telemetryService;
            _cleanService = cleanService;
            _solsalixService = solsalixService;
            _osFacilities = osFacilities;
            // All progress in the dialog comes from these service callbacks, so the subscriptions
            // are in place before any check can start.
            _updateService.UpdateAvailable += OnUpdateAvailable;
            _updateService.UpdateDownloaded += OnUpdateDownloaded;
            _updateService.UpdateProgress += OnUpdateProgress;
            _updateService.UpdateApplied += OnUpdateApplied;
            _solsalixService.UIComponentsUpdated += OnUIComponentsUpdated;
            // AutoReset keeps the timer firing every 1000 ms until it is stopped, giving one
            // RestartCountdown decrement per second.
            _restartTimer = new Timer
            {
                AutoReset = true,
                Interval = 1000
            };
            _restartTimer.Elapsed += OnSecondElapsed;
        }
        #endregion

        #region ICommand Members

        /// <summary>
        /// Command raised to start the update process.
        /// </summary>
        public DelegateCommand<string> StartUpdateCommand => _startUpdateCommand ?? (_startUpdateCommand = new DelegateCommand<string>(ExecuteStartUpdateCommand));

        /// <summary>
        /// Command raised to close the modal at any given time.
        /// Warning that the computer will be partially protected if the modal isn't in the "up to date" state.
        /// </summary>
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(ExecuteCloseCommand));

        /// <summary>
        /// Command raised to install the newly downloaded program updates
        /// </summary>
        public DelegateCommand<string> InstallNowCommand => _installNowCommand ?? (_installNowCommand = new DelegateCommand<string>(ExecuteInstallNowCommand));

        /// <summary>
        /// Command raised to open the UI and indicate a more optimal update experience
        /// </summary>
        public DelegateCommand RestartUICommand => _restartUICommand ?? (_restartUICommand = new DelegateCommand(ExecuteRestartUICommand));

        /// <summary>
        /// Command raised when a user clicks on the support link in the modal
        /// </summary>
        public DelegateCommand<string> SupportCommand => _supportCommand ?? (_supportCommand = new DelegateCommand<string>(ExecuteSupportCommand));

        /// <summary>
        /// Command raised when a user clicks "Restart your computer" to enable post reboot threat removal
        /// </summary>
        public DelegateCommand<string> RestartComputerCommand => _restartComputerCommand ?? (_restartComputerCommand = new DelegateCommand<string>(ExecuteRestartComputerCommand));

        #endregion

        #region Properties

        /// <summary>
        /// The current state for checking for program updates.
        /// </summary>
        public CheckForUpdatesState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }
        /// <summary>
        /// The progress of downloading all program updates (between 0 and 100).
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        /// <summary>
        /// Seconds until the UI will automatically be restarted so that the update can be installed
        /// </summary>
        public int RestartCountdown
        {
            get => _restartCountdown;
            set => SetProperty(ref _restartCountdown, value);
        }
        #endregion

        #region Navigation Methods
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Reset on every arrival, before a pending restart may start the timer, so a restart
            // shown on arrival counts down from 30 seconds.
            RestartCountdown = 30;
            var options = navigationContext?.Parameters.GetValue<CheckForUpdatesOptions>("options");
            // ShowPendingRestart takes precedence if both options are set; with no options at all,
            // a fresh check starts.
            if (options?.ShowPendingRestart == true)
            {
                OnUIComponentsUpdated();
            }
            else if (options?.ShowFullyUpdated == true)
            {
                State = CheckForUpdatesState.UpdateComplete;
            }
            else
            {
                // Begin the process automatically for now
                CheckForUpdates();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // do nothing
        }
        #endregion

        #region Helper Methods
        private void CheckForUpdates()
        {
            // If a scan is launching or running, or a DOR is required, the check stops before the
            // update service is called, and State shows which condition blocked it.
            var state = _scanService.GetScanState();
            if (state == ScanState.LaunchingScan || state == ScanState.ScanRunning)
            {
                State = CheckForUpdatesState.ScanInProgress;
                return;
            }

            if (_cleanService.IsDORRequired())
            {
                State = CheckForUpdatesState.PendingQuarantine;
                return;
            }
            
            // Both are reset before Update, so the callbacks it triggers count only this check's
            // packages.
            _packages.Clear();
            _packagesDownloaded = 0;
            _UpdateResult result = _updateService.Update(true, true, true, true);
            switch (result)
            {
                case _UpdateResult.UPDATE_RESULT_CHECK:
                    State = CheckForUpdatesState.Checking;
                    break;
                case _UpdateResult.UPDATE_RESULT_DOWNLOAD:
                case _UpdateResult.UPDATE_RESULT_INSTALL:
                    State = CheckForUpdatesState.UpdateInProgress;
                    break;
                // NONE leaves State untouched, so the dialog keeps whatever state it already had.
                case _UpdateResult.UPDATE_RESULT_NONE:
                    break;
                case _UpdateResult.UPDATE_RESULT_FAILED:
                    State = CheckForUpdatesState.UpdateFailure;
                    break;
                default:
                    break;
            }
        }

        private void OnSecondElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. When the count reaches zero, the timer is stopped
            // before restarting so no further tick repeats the restart.
            RestartCountdown--;
            if (RestartCountdown <= 0)
            {
                _restartTimer.Stop();
                ExecuteRestartUICommand();
            }
        }

        #endregion

        #region SOLSALIX Engine Notifications
        private void OnUpdateAvailable(_UpdatePackageType packageType, bool updateAvailable, string version)
        {
            // Only packages with an update available are collected; each such report adds one
            // entry.
            if (updateAvailable)
                _packages.Add(packageType);
        }

        private void OnUpdateDownloaded(string filePath, _UpdatePackageType packageType, string newVersion, bool downloadSuccessful)
        {
            if (downloadSuccessful)
                _packagesDownloaded++;
            // Gives the share of collected packages downloaded, rounded up: 1 of 3 gives 34.
            Progress = (int)Math.Ceiling(100.0 * _packagesDownloaded / _packages.Count);
        }

        private void OnUpdateProgress(_UpdatePackageType pkgType, _UpdatePhase phase, int stage, int stageCount, int errorCode)
        {
            // Once State is AfterRestart, ScanInProgress or UpdateFailure, later progress
            // callbacks are ignored, so a failure is not overwritten by subsequent phases.
            if (State == CheckForUpdatesState.AfterRestart ||
                State == CheckForUpdatesState.ScanInProgress || 
                State == CheckForUpdatesState.UpdateFailure)
            {
                return;
            }

            // Outside those states, any non-zero error code ends the check in UpdateFailure,
            // whatever the phase.
            if (errorCode != 0)
            {
                State = CheckForUpdatesState.UpdateFailure;
                return;
            }

            switch (phase)
            {
                case _UpdatePhase.UpdatePhase_CATALOG:
                    State = CheckForUpdatesState.Checking;
                    break;
                case _UpdatePhase.UpdatePhase_BEGIN_DOWNLOAD:
                    Progress = 0;
                    State = CheckForUpdatesState.Downloading;
                    break;
                case _UpdatePhase.UpdatePhase_DOWNLOAD:
                    // Adds the finished-package share to the current package's stage share. With 2
                    // packages, 1 downloaded and stage 2 of 4, this is 100*2/(4*2) + 100*1/2 = 25
                    // + 50 = 75.
                    Progress = (int)Math.Ceiling((100.0 * stage / (stageCount * _packages.Count)) + (100.0 * _packagesDownloaded / _packages.Count));
                    break;
                case _UpdatePhase.UpdatePhase_INSTALL:
                    State = CheckForUpdatesState.Installing;
                    break;
                case _UpdatePhase.UpdatePhase_COMPLETE:
                    // Completion only changes State when reported for Update_NONE; completions for
                    // individual package types leave it as it is.
                    if (pkgType == _UpdatePackageType.Update_NONE)
                    {
                        if (_packages.Count == 0)
                        {
                            // Engine will return UpdatePhase_COMPLETE if no updates are available, or we ran offline, and it hit the "There aren't any updates, so stop" objective
                            // In which case the "we updated succesfully" state would be misleading!
                            _updateService.GetUpdateDetails(_UpdatePackageType.Update_ENGINE, out var newVersionAvailable, out var _, out var _);
                            // With nothing collected, the phase alone cannot tell an up-to-date
                            // install from one with a newer engine version, so the engine package
                            // is queried directly.
                            State = newVersionAvailable
                                ? CheckForUpdatesState.NewVersionAvailable
                                : CheckForUpdatesState.UpToDate;
                        }
                        else if (_packages.Contains(_UpdatePackageType.Update_ENGINE) && State != CheckForUpdatesState.RestartRequired)
                        {
                            State = CheckForUpdatesState.ReadyToInstall;
                        }
                        else
                        {
                            State = CheckForUpdatesState.UpdateComplete;
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Udpate Notifications
        private void OnUpdateApplied(string filePath, _UpdatePackageType packageType, string newVersion, bool successful)
        {
            if (!successful)
            {
                // Each failure gets a new correlation id. The operation name carries the package
                // type, for example OnUpdateApplied.Update_ENGINE.
                string correlationId = Guid.NewGuid().ToString();
                string operation = "OnUpdateApplied." + Enum.GetName(typeof(_UpdatePackageType), packageType);
                string objValues = "OnUpdateApplied.UpdateFailure,objType=" + filePath + ",NewVersion=" + newVersion;
                _telemetryService.SendTraceAction("", operation, objValues, correlationId, "DB_CU_Update");
                State = CheckForUpdatesState.UpdateFailure;
            }
        }

        private void OnUIComponentsUpdated()
        {
            // Reached from the service event or directly from OnNavigatedTo; starting the timer
            // begins counting down from RestartCountdown's current value.
            _restartTimer.Start();
            State = CheckForUpdatesState.RestartRequired;
        }
        #endregion

        #region ICommand Members
        private void ExecuteStartUpdateCommand(string	automationID)
        {
            CheckForUpdates();
        }

        private void ExecuteCloseCommand(string	automationID)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
        private void ExecuteInstallNowCommand(string	automationID)
        {
            _updateService.GetUpdateDetails(_UpdatePackageType.Update_ENGINE, out var newVersionAvailable, out var installerFile, out var _);
            if (newVersionAvailable)
            {
                // The installer path is wrapped in quotes so a path containing spaces stays a
                // single argument.
                var installerPath = "\"" + installerFile + "\"";
                var arguments = "";
                if (_updateService.BetaChannelUpdates)
                    arguments = "/channel beta";
                _osFacilities.LaunchProcess(installerPath, arguments);
                // After launching the installer, the UI asks to exit with the upgrade-progress
                // code. If no new version is reported, nothing happens and the dialog stays open.
                _eventAggregator.GetEvent<ExitUIRequested>().Publish(ExitCodes.DisplayUpgradeProgress);
            }
        }

        private void ExecuteRestartUICommand()
        {
            // Stopping the timer first keeps a manual click from being followed by a second,
            // automatic restart when the countdown runs out.
            if (_restartTimer.Enabled)
                _restartTimer.Stop();

            // The registry flag and the restart request are only sent when the session id can be
            // read, but the modal closes either way.
            if (_osFacilities.GetCurrentSessionID(out var sessionId))
            {
                _osFacilities.WriteRegistryValue("AfterUiUpdateFlag", "1");
                _solsalixService.ProceedWithUIUpdate((uint)sessionId);
            }
            // Send runs the close synchronously on the captured context, which matters when this
            // method is called from the timer's thread.
            _mainThreadContext.Send((x) => { _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish(); }, null);
        }

        private void ExecuteSupportCommand(string automationID)
        {
            _osFacilities.OpenUrl(new Uri("https://support.example/gethelp"));
        }

        private void ExecuteRestartComputerCommand(string automationID)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
            _osFacilities.RestartComputer();
        }
        #endregion

    }
}
