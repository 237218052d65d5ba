using Draberia.Protection.Interop;
using Prism.Mvvm;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// One detection of the current scan. It starts selected; unselected rows are left out of the
    /// quarantine and become exclusions.
    /// </summary>
    public class ScanThreatsDataModel : BindableBase
    {
        private bool _isSelected = true;

        public ScanThreatsDataModel(string threatName, _ScanObjectType objectType, string location, string traceId)
        {
            ThreatName = threatName;
            ObjectType = objectType;
            Location = location;
            TraceId = traceId;
        }

        public string ThreatName { get; }
        public _ScanObjectType ObjectType { get; }
        public string Location { get; }
        public string TraceId { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
