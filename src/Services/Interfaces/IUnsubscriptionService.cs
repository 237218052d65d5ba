namespace PelvaZo.Services.Interfaces
{
    public interface IUnsubscriptionService
    {
        /// <summary>Detaches the handlers that services attached to other services, before exit.</summary>
        void ExecuteAllServiceUnsubscriptions();
    }
}
