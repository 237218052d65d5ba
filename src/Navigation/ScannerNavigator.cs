/*
 * Chooses which scanner page to show by translating ScannerPage values into navigation states and
 * reacting to scan state changes raised by IScanService. Requests are dropped while the scanner
 * panel is closed, so ScannerPanelOpened must be called before HandleScannerNavigation can move
 * anything. The threats-page flag and the previous scan state carry over between events and steer
 * later choices. Flag changes are published through ShowThreatsPageChanged.
 */
using System;
using PelvaZo.Core.Enums;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Events;
using Prism.Regions;
using static PelvaZo.Enums.ScannerEnums;

namespace PelvaZo.Navigation;

public class ScannerNavigator : IScannerNavigator
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IScanService _scanService;
    private readonly INavigationService _navigationService;

    private bool _isScannerPanelOpen = false;
    private bool _showThreatsPage = false;
    /// <summary>
    /// Scan state from the previous ScanStateChanged event. It is updated only at the end of
    /// OnScanStateChanged, so the handling compares against the prior value.
    /// </summary>
    private ScanState _lastScanState;
    public bool ShowThreatsPage => _showThreatsPage;

    public ScannerNavigator(IEventAggregator eventAggregator, IScanService scanService,
                            INavigationService navigationService)
    {
        _scanService = scanService;
        _eventAggregator = eventAggregator;
        _navigationService = navigationService;
        _scanService.ScanStateChanged += OnScanStateChanged;
        _showThreatsPage = UiUtils.ShowScanThreatView(_scanService);
    }

    public void ScannerPanelOpened()
    {
        _isScannerPanelOpen = true;
    }

    public void ScannerPanelClosed()
    {
        // With NavigationService, ClosedState clears every region that shows a page, not only the
        // scanner's.
        _navigationService.TransitionToState(NavigationState.ClosedState, null);
        _isScannerPanelOpen = false;
    }

    public void CloseThreatsPage()
    {
        _showThreatsPage = false;
        _eventAggregator.GetEvent<ShowThreatsPageChanged>().Publish(_showThreatsPage);
        // ScanThreats lists ScanResults as a valid next state, so this move is accepted.
        NavigateScannerPage(ScannerPage.Results);
    }

    public void NavigateScannerPage(ScannerPage scannerPage, NavigationParameters? navigationParameters = null)
    {
        if (!_isScannerPanelOpen) { return; }

        // Any page not listed falls back to ScanSelect.
        var navigationState = scannerPage switch
        {
            ScannerPage.Select => NavigationState.ScanSelect,
            ScannerPage.Progress => NavigationState.ScanProgress,
            ScannerPage.Results => NavigationState.ScanResults,
            ScannerPage.Threats => NavigationState.ScanThreats,
            ScannerPage.Scheduler => NavigationState.ScanScheduler,
            ScannerPage.Reports => NavigationState.ScanReports,
            _ => NavigationState.ScanSelect
        };

        _navigationService.TransitionToState(navigationState, navigationParameters);
    }

    public void HandleScannerNavigation()
    {
        // A pending threats page takes priority over every scan state.
        if (ShowThreatsPage)
        {
            NavigateScannerPage(ScannerPage.Threats);
            return;
        }
        switch (_scanService.GetScanState())
        {
            // Scanner opening with running scan
            case ScanState.Running:
                NavigateScannerPage(ScannerPage.Progress);
                break;
            // Scanner opening during custom scan assessment, do not change current page
            case ScanState.ScanRunning
                when _lastScanState == ScanState.Running:
                break;
            // Scanner opening during pre-dismissal, display custom scan progress page
            case ScanState.ScanRunning:
                // Reached only when the previous state was not Running, because the guarded
                // ScanRunning case above matches first and keeps the current page.
                NavigateScannerPage(ScannerPage.Progress);
                break;
            // Scanner opening with completed scan
            case ScanState.Finished:
            case ScanState.FinishWanted:
            case ScanState.Pending:
                NavigateScannerPage(ScannerPage.Results);
                break;
            // Scanner opening during warning page, do not change current page
            case ScanState.RemovalWarningScreen:
                break;
            // Stays on the current page when the previous state was RemovalWarningScreen;
            // otherwise shows ScanSelect.
            default:
                if (_lastScanState != ScanState.RemovalWarningScreen)
                {
                    NavigateScannerPage(ScannerPage.Select);
                }
                break;
        }
    }
    private void OnScanStateChanged(ScanState scanState)
    {
        bool scanComplete = scanState is ScanState.Finished
                                       or ScanState.FinishWanted;

        if (scanComplete)
        {
            // Scanner open after completing a scan, navigate to the scan results (or threat) page
            if (_scanService.GetScanDetails().NumThreatsDetected > 0)
            {
                NavigateScannerPage(ScannerPage.Threats);
                // The flag is set even if the panel is closed and the navigation was dropped, so
                // opening the panel later leads to Threats through HandleScannerNavigation.
                _showThreatsPage = true;
            }
            else
            {
                NavigateScannerPage(ScannerPage.Results);
                _showThreatsPage = false;
            }
            _eventAggregator.GetEvent<ShowThreatsPageChanged>().Publish(ShowThreatsPage);
        }
        else
        {
            HandleScannerNavigation();
        }

        _lastScanState = scanState;
    }
}
