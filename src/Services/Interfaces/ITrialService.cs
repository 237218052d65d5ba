namespace PelvaZo.Services.Interfaces
{
    public interface ITrialService
    {
        /// <summary>Whether the trial expiration dialog is due now.</summary>
        bool ShowTrialExpirationModal();
    }
}
