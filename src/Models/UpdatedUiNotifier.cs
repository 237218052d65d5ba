/*
 * Looks for the OS key named AfterUiUpdateFlag. If it is present, the key is removed and a
 * check-for-updates event is published that asks for the fully-updated status to be shown. The
 * return value reports whether this happened.
 */
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using Prism.Events;

namespace PelvaZo.Models
{
    public class UpdatedUiNotifier : IUpdatedUiNotifier
    {
        private readonly IOSFacilities _osFacilities;
        private readonly IEventAggregator _eventAggregator;

        public UpdatedUiNotifier(IOSFacilities osFacilities, IEventAggregator eventAggregator)
        {
            _osFacilities = osFacilities;
            _eventAggregator = eventAggregator;
        }

        public bool CheckAndShowUpdateStatus()
        {
            if (_osFacilities.HasKey("AfterUiUpdateFlag"))
            {
                // Deleting the key before publishing makes later calls return false, so each
                // marker triggers the event only once.
                _osFacilities.DeleteKey("AfterUiUpdateFlag");
                _eventAggregator
                    .GetEvent<CheckForUpdatesEvent>()
                    .Publish(new CheckForUpdatesOptions { ShowFullyUpdated = true });
                return true;
            }
            return false;
        }
    }
}
