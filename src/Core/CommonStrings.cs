namespace PelvaZo.Core
{
    public static class CommonStrings
    {
        public const string ProgramName = "PelvaZo";
        /// <summary>Client ID under which the previous major version stored its settings with the policies service.</summary>
        public const string MB4SettingsClientID = "MB4Settings";
        public const string RegistryWindowsExplorerAdvanced = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        /// <summary>Open-file dialog filters.</summary>
        public const string SelectApplication = "Applications (*.exe)|*.exe";
        public const string ApplicationsAllFiles = "Applications (*.exe)|*.exe|All files (*.*)|*.*";
    }
}
