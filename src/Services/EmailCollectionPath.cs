namespace PelvaZo.Services
{
    /// <summary>
    /// The screen an e-mail address was collected on, sent as the path of the collection request.
    /// </summary>
    public static class EmailCollectionPath
    {
        public const string Onboarding = "onboarding";
        public const string InAppUpsell = "in-app-upsell";
    }
}
