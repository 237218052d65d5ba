namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Names of navigation parameters shared between view models.
    /// </summary>
    public static class DataParameters
    {
        public const string tab = "tab";
        public const string source = "source";
        public const string HideHeader = "HideHeader";
        public const string activatingTrial = "activatingTrial";
        public const string trialStartSource = "trialStartSource";
    }
}
