using PelvaZo.UICommon;

namespace PelvaZo.Core.Policies
{
    public static class PolicyEnums
    {
        public static class Tamper
        {
            /// <summary>The protected-area bits that lock each part of the detection history panel and the settings.</summary>
            [Flags]
            public enum TamperProtectionAreaMask : uint
            {
                Quarantine = (uint)TamperProtectionMask.Process_Defensive,
                ScanHistory = (uint)TamperProtectionMask.Process_Offensive,
                AllowList = (uint)TamperProtectionArea.AllowList,
                /// <summary>Exclusions are kept in the allow list, so they share its lock.</summary>
                Exclusions = AllowList,
                Settings = (uint)TamperProtectionMask.Files
            }
        }
    }
}
