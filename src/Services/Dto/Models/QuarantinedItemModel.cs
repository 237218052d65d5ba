/*
 * Builds a quarantine list row from the engine's fields, storing quarantineItemId as Id and
 * cleanTime as Date. Only IsSelected raises change notifications, through BindableBase's
 * SetProperty, which raises one only when the value actually changes. Reassigning any other
 * property will not refresh a view bound to it.
 */
using Draberia.Protection.Interop;
using Prism.Mvvm;

namespace PelvaZo.Services.Dto.Models
{
    /// <summary>
    /// One row of the quarantine list; IsSelected notifies because the select-all box sets it.
    /// </summary>
    public class QuarantinedItemModel : BindableBase
    {
        private bool _isSelected;

        public QuarantinedItemModel(string quarantineItemId, string threatName, DateTime cleanTime, _ScanObjectType objectType, string objectPath)
        {
            Id = quarantineItemId;
            ThreatName = threatName;
            Date = cleanTime;
            ObjectType = objectType;
            ObjectPath = objectPath;
        }

        public string Id { get; set; }
        public string ThreatName { get; set; }
        public DateTime Date { get; set; }
        public _ScanObjectType ObjectType { get; set; }
        public string ObjectPath { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
