namespace PelvaZo.Services.Interfaces
{
    public interface IEmailCollectorService
    {
        /// <summary>Sends the address to the e-mail collection server; path is an EmailCollectionPath value.</summary>
        Task SendCollectedEmailAsync(string email, string path);
    }
}
