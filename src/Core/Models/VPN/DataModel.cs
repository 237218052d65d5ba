using Prism.Mvvm;

namespace PelvaZo.Core.Models.VPN
{
    /// <summary>
    /// A selectable VPN location, country or city; the base of CountryModel and CityModel.
    /// </summary>
    public class DataModel : BindableBase
    {
        private bool _isEnabled = true;

        public string Id { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
    }
}
