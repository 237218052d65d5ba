/*
 * Returns the installation token encrypted for this machine, as a Base64 string.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface IEncryptionService
    {
        string GetEncryptedInstallationToken();
    }
}
