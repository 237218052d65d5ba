namespace PelvaZo.Models.NotificationModels
{
    /// <summary>Telemetry tags of notifications shown to a control group.</summary>
    public static class ClientFlagStrings
    {
        public const string ControlVariantTelemetryString = "control";
        public const string TurnOffTrialNotificationExperimentName = "turn-off-trial-notifications";
    }
}
