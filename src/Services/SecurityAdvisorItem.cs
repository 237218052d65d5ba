using Prism.Mvvm;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Services
{
    /// <summary>
    /// One monitored item of the security advisor: where it is shown (Card, Category) and its
    /// current state.
    /// </summary>
    public class SecurityAdvisorItem : BindableBase
    {
        private ItemState _state;
        private bool _ignored;
        private bool _itemResolved;

        public MonitoredItem Type { get; set; }
        public MonitoredCard Card { get; set; }
        public MonitoredCategory Category { get; set; }
        public bool IsPremiumFeature { get; set; }

        public ItemState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool Ignored
        {
            get => _ignored;
            set => SetProperty(ref _ignored, value);
        }

        public bool ItemResolved
        {
            get => _itemResolved;
            set => SetProperty(ref _itemResolved, value);
        }
    }
}
