namespace PelvaZo.Services.Enums
{
    /// <summary>
    /// Values of ApplicationSettings.CountOnboardingSeen: 0 until the onboarding is done, then 1.
    /// </summary>
    public enum OnboardingViewAction
    {
        Complete = 1
    }
}
