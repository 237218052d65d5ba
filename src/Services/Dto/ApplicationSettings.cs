/*
 * Application settings. ShowWelcomeToMb5Dialog and StartupLicenseCheck start as true, and
 * EmailCollected is nullable, so it can hold "not set" apart from yes and no.
 */
namespace PelvaZo.Services.Dto
{
    public class ApplicationSettings
    {
        public bool ClassicDashboard { get; set; }
        public int CountOnboardingSeen { get; set; }
        public bool? EmailCollected { get; set; }
        public bool ShowWelcomeToMb5Dialog { get; set; } = true;
        public bool StartupLicenseCheck { get; set; } = true;
        public string Theme { get; set; }
        public bool WidenStrings { get; set; }
    }
}
