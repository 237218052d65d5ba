/*
 * Shows the list of scan threats handed over through navigation and keeps its displayed count in
 * step with that list. OnNavigatedTo takes the "threats" collection and subscribes to its changes,
 * and OnNavigatedFrom unsubscribes. When the list becomes empty, the modal is closed through
 * CloseSecondaryModalEvent. The other commands either open a blog link for a threat or close the
 * modal.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Models;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class ScanDetectionsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IOSFacilities _osFacilities;

        private DelegateCommand<string> _closeCommand;
        private DelegateCommand<string> _viewThreatsCommand;

        private ObservableCollection<ScanThreatsDataModel> _detections = new ObservableCollection<ScanThreatsDataModel>();

        public ScanDetectionsViewModel(IEventAggregator eventAggregator, IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _osFacilities = osFacilities;
        }

        public bool KeepAlive => false;

        /// <summary>
        /// Computed with no backing field, so the view only learns of changes through explicit
        /// RaisePropertyChanged calls.
        /// </summary>
        public int DetectionCount => Detections.Count;

        public ObservableCollection<ScanThreatsDataModel> Detections
        {
            get => _detections;
            private set => SetProperty(ref _detections, value);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Takes the caller's own collection instance rather than a copy, so removals made
            // elsewhere raise OnCollectionChanged here.
            Detections = navigationContext?.Parameters?.GetValue<ObservableCollection<ScanThreatsDataModel>>("threats");
            Detections.CollectionChanged += OnCollectionChanged;

            // Needed because replacing Detections does not notify DetectionCount.
            RaisePropertyChanged("DetectionCount");
        }

        /// <returns>Whether or not this view model is able to handle a specific navigation request.</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Detaches the handler so the caller's collection no longer calls into this view
            // model.
            Detections.CollectionChanged -= OnCollectionChanged;
        }

        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        public DelegateCommand<string> ViewThreatsCommand => _viewThreatsCommand ?? (_viewThreatsCommand = new DelegateCommand<string>(OnViewThreatsCommand));

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Once the last detection is gone, the modal is closed instead of showing a count of
            // zero.
            if (Detections.Count == 0)
            {
                _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
            }
            else
            {
                RaisePropertyChanged("DetectionCount");
            }
        }

        private void OnViewThreatsCommand(string threatName)
        {
            // The threat name is turned into a blog URL and opened through the OS facilities.
            _osFacilities.OpenUrl(new System.Uri(UrlUtils.GetThreatsBlogLink(threatName)));
        }

        private void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
