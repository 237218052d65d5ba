namespace PelvaZo.Services
{
    /// <summary>Logger category of the licence messages; the licence itself is ILicenseService.</summary>
    public sealed class LicenseService
    {
        private LicenseService()
        {
        }
    }
}
