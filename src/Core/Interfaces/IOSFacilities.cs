using System.Diagnostics;
using System.Windows;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Models;

namespace PelvaZo.Core.Interfaces
{
    public interface IOSFacilities
    {
        bool IsSafeMode();
        bool IsWindows10OrHigher();
        string GetWindowsVersionString();
        IEnumerable<string> GetInstalledAntiVirusPrograms();
        DateTime GetCleanInstallationDateTime();
        int GetDaysSinceInstall();
        string GetDownloadsFolderLocation();
        bool GetCurrentSessionID(out int sessionId);
        /// <summary>Text of a Windows error code.</summary>
        string GetSystemMessage(int winErrorCode);
        /// <summary>The window's restored bounds, or defaultPlacement when the OS cannot give them.</summary>
        WindowLayout GetWindowPlacementOrDefault(IntPtr windowHandle, double scale, WindowLayout defaultPlacement);
        void SetImmersiveDarkMode(Theme theme, Window window);
        List<ProcessDetailsWithIcon> GenerateProcessListWithIcons();
        /// <summary>The registry value, or null when it is missing.</summary>
        object ReadRegistryValueData(string keyPath, string valueName);
        /// <summary>HasKey, DeleteKey and WriteRegistryValue work on the program's own registry key.</summary>
        bool HasKey(string name);
        void DeleteKey(string name);
        void WriteRegistryValue(string name, string value);
        void OpenUrl(Uri url);
        void LaunchProcess(string path, string arguments, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal);
        bool IsSignedByTrustedPublisher(string path);
        bool RunDraberiaAssistant(string arguments);
        void RestartComputer();
        void Exit(int exitCode);
    }
}
