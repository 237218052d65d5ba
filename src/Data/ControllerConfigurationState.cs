using PelvaZo.Services.Enums;

namespace PelvaZo.Data
{
    /// <summary>
    /// Marks a one-time default configuration as done, per controller and licence state.
    /// </summary>
    public class ControllerConfigurationState
    {
        public int Id { get; set; }
        public ControllerConfigurationType Type { get; set; }
        public bool IsLicensed { get; set; }
        public bool Initialized { get; set; }

        public override string ToString() => $"{Type} (licensed: {IsLicensed}, initialized: {Initialized})";
    }
}
