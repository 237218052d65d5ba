using System.Security.Cryptography;
using System.Text;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// AES-256 (CBC) with a key derived from this machine: the SHA-256 of the machine name and the
    /// licence's machine id. The random IV goes in front of the cipher text, all in Base64.
    /// </summary>
    public class EncryptionService : IEncryptionService
    {
        private readonly ILicenseService _licenseService;

        public EncryptionService(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        /// <summary>
        /// Empty when the licence has no installation token.
        /// </summary>
        public string GetEncryptedInstallationToken()
        {
            string token = _licenseService.InstallationToken;
            if (string.IsNullOrEmpty(token))
            {
                return string.Empty;
            }

            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes($"{Environment.MachineName}|{_licenseService.MachineId}"));
            byte[] cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(token), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipherText).ToArray());
        }
    }
}
