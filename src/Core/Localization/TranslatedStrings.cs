namespace PelvaZo.Core.Localization
{
    /// <summary>Groups of translation keys; DetectionHistoryPanelViewModel imports these groups.</summary>
    public static class TranslatedStrings
    {
        public static class UIInformation
        {
            public static class Troubleshooting
            {
            }
        }
    }
}
