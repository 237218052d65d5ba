namespace PelvaZo.Core.Models.VPN
{
    /// <summary>A VPN server country (two-letter Id) and its cities.</summary>
    public class CountryModel : DataModel
    {
        private bool _isSelected;

        public List<CityModel> Cities { get; set; } = new List<CityModel>();

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
