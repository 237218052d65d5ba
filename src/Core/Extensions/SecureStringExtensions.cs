using System.Runtime.InteropServices;
using System.Security;

namespace PelvaZo.Core.Extensions
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Copies the secret into a plain string; the unmanaged copy is zeroed at once. A null
        /// SecureString gives an empty string.
        /// </summary>
        public static string ToUnsecureString(this SecureString secureString)
        {
            if (secureString == null || secureString.Length == 0)
            {
                return string.Empty;
            }

            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(pointer) ?? string.Empty;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
