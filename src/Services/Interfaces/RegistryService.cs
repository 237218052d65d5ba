using Microsoft.Win32;
using PelvaZo.Core;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Switches an administrator or the installer sets in HKEY_LOCAL_MACHINE\SOFTWARE\PelvaZo; a
    /// missing value, or no registry (tests), means off.
    /// </summary>
    public class RegistryService : IRegistryService
    {
        private const string KeyPath = @"SOFTWARE\" + CommonStrings.ProgramName;

        public bool GetNotificationsOverrideCategoryEnabled()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }

            using var key = Registry.LocalMachine.OpenSubKey(KeyPath);
            return key?.GetValue("NotificationsOverrideCategory") is int value && value != 0;
        }
    }
}
