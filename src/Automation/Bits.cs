using PelvaZo.UICommon;

namespace PelvaZo.Automation
{
    /// <summary>Tamper protection bits checked outside the settings pages.</summary>
    public static class Bits
    {
        /// <summary>Quitting the program (the UpdateProtection node of the tamper protection tree).</summary>
        public const uint TAMPERPROTECTION_EXIT = (uint)TamperProtectionMask.UpdateProtection;
    }
}
