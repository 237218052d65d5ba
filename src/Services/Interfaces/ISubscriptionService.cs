namespace PelvaZo.Services.Interfaces
{
    public interface ISubscriptionService
    {
        /// <summary>Whether the subscription expiration dialog is due now.</summary>
        bool ShowSubscriptionExpirationModal();
    }
}
