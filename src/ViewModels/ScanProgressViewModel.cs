/*
 * Shows live progress of the running scan on a page that is rebuilt each time it is shown.
 * Arriving subscribes to three scan service events and reads the current state at once; leaving
 * unsubscribes. Every event, whatever its payload, causes a full re-read of the phase, the scanned
 * count and the threat count from the service.
 */
using PelvaZo.Core.Events;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The scanner panel's Progress page: the running scan's phase, the items scanned and the threats
    /// found, read again from the scan service at each of its events while the page is shown.
    /// </summary>
    public class ScanProgressViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IScanService _scanService;
        private string _scanPhase;
        private int _itemsScanned;
        private uint _threatsFound;

        public ScanProgressViewModel(IScanService scanService)
        {
            _scanService = scanService;
        }

        public string ScanPhase
        {
            get => _scanPhase;
            private set => SetProperty(ref _scanPhase, value);
        }

        public int ItemsScanned
        {
            get => _itemsScanned;
            private set => SetProperty(ref _itemsScanned, value);
        }

        public uint ThreatsFound
        {
            get => _threatsFound;
            private set => SetProperty(ref _threatsFound, value);
        }

        /// <summary>
        /// False lets the region drop this page when it is left, so a fresh instance subscribes on
        /// the next visit.
        /// </summary>
        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _scanService.ScanProgressEvent += OnScanProgress;
            _scanService.ThreatDetectedEvent += OnThreatDetected;
            _scanService.ScanStateChanged += OnScanStateChanged;
            // Read once here so the page is filled before the first event arrives.
            Refresh();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Detaching keeps the service from calling back into a page that is no longer shown.
            _scanService.ScanProgressEvent -= OnScanProgress;
            _scanService.ThreatDetectedEvent -= OnThreatDetected;
            _scanService.ScanStateChanged -= OnScanStateChanged;
        }

        private void OnScanProgress(ScanProgressEvent progress) => Refresh();

        private void OnThreatDetected(ThreatDetectedEvent threat) => Refresh();

        private void OnScanStateChanged(ScanState state) => Refresh();

        private void Refresh()
        {
            // The phase comes as a service value and is turned into display text by UiUtils.
            ScanPhase = UiUtils.ToLocalizedScanPhaseString(_scanService.GetScanPhase());
            ScanDetails details = _scanService.GetScanDetails();
            ItemsScanned = details.NumObjectsScanned;
            ThreatsFound = details.NumThreatsDetected;
        }
    }
}
