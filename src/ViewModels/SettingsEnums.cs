namespace PelvaZo.ViewModels
{
    public static class SettingsEnums
    {
        /// <summary>
        /// The unit of the update check interval; the value is the index of the unit list.
        /// </summary>
        public enum UpdateCheckPeriod
        {
            Minutes,
            Hours,
            Days
        }
    }
}
