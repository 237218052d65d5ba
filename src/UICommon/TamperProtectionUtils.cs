using Draberia.Protection.Interop;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Services.Dialogs;

namespace PelvaZo.UICommon
{
    /// <summary>
    /// Tamper protection: while restricted access is on and a password is set, an area whose bits
    /// are all in IPoliciesService.ProtectedAreas opens only after the password dialog answers OK.
    /// A correct password unlocks every area for UnlockPeriod.
    /// </summary>
    public static class TamperProtectionUtils
    {
        private const string PasswordDialogName = "TamperProtectionPasswordDialog";
        private static readonly TimeSpan UnlockPeriod = TimeSpan.FromMinutes(5);

        /// <summary>
        /// When the password was last entered (local time); MinValue locks at once.
        /// </summary>
        public static DateTime ProtectionActivationDateTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// True unless the password was entered less than UnlockPeriod ago. A clock set back before
        /// that moment also locks.
        /// </summary>
        public static bool TimeLock()
        {
            TimeSpan elapsed = DateTime.Now - ProtectionActivationDateTime;
            return elapsed < TimeSpan.Zero || elapsed >= UnlockPeriod;
        }

        /// <summary>
        /// True when every bit of area is protected; an empty area never is.
        /// </summary>
        public static bool IsTamperAreaLock(uint area, uint protectedAreas) => area != 0 && (protectedAreas & area) == area;

        /// <summary>
        /// The area is protected and not unlocked by a recent password. Shows no dialog.
        /// </summary>
        public static bool IsTamperLock(uint area, uint protectedAreas) => IsTamperAreaLock(area, protectedAreas) && TimeLock();

        /// <summary>
        /// Returns true when the area stays locked: it is protected, no recent password unlocked it
        /// and the password dialog closed with anything but OK. Returns false, without a dialog,
        /// when the area is not protected.
        /// </summary>
        public static bool TamperProtectionLock(IPoliciesService policiesService, IDialogService dialogService, uint area)
        {
            if (!policiesService.RestrictAccess || string.IsNullOrEmpty(policiesService.Password)
                || !IsTamperLock(area, policiesService.ProtectedAreas))
            {
                return false;
            }

            bool locked = true;
            dialogService.ShowDialog(PasswordDialogName, null, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    locked = false;
                    ProtectionActivationDateTime = DateTime.Now;
                }
            });
            return locked;
        }

        public static bool TamperProtectionLock(IPoliciesService policiesService, IDialogService dialogService, _TamperProtectionFeature feature)
        {
            uint area = feature switch
            {
                _TamperProtectionFeature.SelfProtSchScheduler => (uint)TamperProtectionMask.Registry_HKLM,
                _TamperProtectionFeature.SelfProtRealTimeProt => (uint)TamperProtectionArea.PreferencesHardening,
                _ => 0
            };
            return TamperProtectionLock(policiesService, dialogService, area);
        }

        /// <summary>
        /// Turns tamper protection off: no password, no protected area, locked clock.
        /// </summary>
        public static void ResetTamperProtectionConfig(IPoliciesService policiesService)
        {
            policiesService.ProtectedAreas = 0u;
            policiesService.Password = string.Empty;
            policiesService.RestrictAccess = false;
            ProtectionActivationDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// The display name of a TamperProtectionMask node.
        /// </summary>
        public static string NameByMask(uint mask)
        {
            string key = (TamperProtectionMask)mask switch
            {
                TamperProtectionMask.AllEnabled => "TamperAreaAll",
                TamperProtectionMask.Registry => "TamperAreaScanner",
                TamperProtectionMask.Registry_HKLM => "TamperAreaScanScheduler",
                TamperProtectionMask.Registry_HKCR => "TamperAreaScanReports",
                TamperProtectionMask.Files => "TamperAreaSettings",
                TamperProtectionMask.Files_Plugins => "TamperAreaGeneralSettings",
                TamperProtectionMask.Files_FolderContent => "TamperAreaScanSettings",
                TamperProtectionMask.Files_Folder => "TamperAreaProtectionSettings",
                TamperProtectionMask.Files_MasterBootRecord => "TamperAreaVpnSettings",
                TamperProtectionMask.Files_BootSector => "TamperAreaNotificationSettings",
                TamperProtectionMask.Process => "TamperAreaDetectionHistory",
                TamperProtectionMask.Process_Defensive => "TamperAreaQuarantine",
                TamperProtectionMask.Process_Offensive => "TamperAreaHistory",
                TamperProtectionMask.Process_Cli => "TamperAreaAllowList",
                TamperProtectionMask.Service => "TamperAreaSubscription",
                TamperProtectionMask.UpdateProtection => "TamperAreaExit",
                _ => null
            };
            return (key != null ? TranslationService.GetValue(key) : null) ?? $"0x{mask:X}";
        }
    }
}
