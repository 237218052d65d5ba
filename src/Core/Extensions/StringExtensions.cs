using System.Globalization;
using System.Text.RegularExpressions;

namespace PelvaZo.Core.Extensions
{
    /// <summary>
    /// Format checks for text typed by the user. They say nothing about whether a key, code or
    /// address is accepted anywhere.
    /// </summary>
    public static class StringExtensions
    {
        private static readonly Regex EmailFormat = new(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$", RegexOptions.CultureInvariant);

        // Four or five groups of five letters or digits, for example ABCDE-12345-FGHIJ-67890.
        private static readonly Regex LicenseKeyFormat = new(@"^[A-Z0-9]{5}(-[A-Z0-9]{5}){3,4}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        // "MB-" and six to sixteen letters or digits, for example MB-4F7K2Q9X.
        private static readonly Regex MBCodeFormat = new(@"^MB-[A-Z0-9]{6,16}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static bool IsValidEmail(this string value)
        {
            return !string.IsNullOrEmpty(value) && value.Length <= 254 && EmailFormat.IsMatch(value)
                   && value.IndexOf('@') <= 64 && !value.Contains("..");
        }

        public static bool IsValidLicenseKey(this string value) => !string.IsNullOrEmpty(value) && LicenseKeyFormat.IsMatch(value);

        public static bool IsValidMBCode(this string value) => !string.IsNullOrEmpty(value) && MBCodeFormat.IsMatch(value);

        /// <summary>
        /// Four dot-separated decimal numbers from 0 to 255, for example 192.168.0.1 (leading zeros
        /// are allowed: the callers drop them). With allowPrefixLength a network prefix such as /24
        /// (0 to 32) may follow.
        /// </summary>
        public static bool IsValidIPv4(this string value, bool allowPrefixLength)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            string address = value;
            int slash = value.IndexOf('/');
            if (slash >= 0)
            {
                if (!allowPrefixLength || !IsNumberInRange(value[(slash + 1)..], 0, 32))
                {
                    return false;
                }

                address = value[..slash];
            }

            string[] parts = address.Split('.');
            return parts.Length == 4 && parts.All(part => IsNumberInRange(part, 0, 255));
        }

        /// <summary>
        /// A decimal port number from 1 to 65535; leading zeros are allowed (the callers drop them).
        /// </summary>
        public static bool IsValidPort(this string value) => IsNumberInRange(value, 1, 65535);

        private static bool IsNumberInRange(string text, int min, int max)
        {
            return !string.IsNullOrEmpty(text) && text.Length <= 5 && text.All(c => c is >= '0' and <= '9')
                   && int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int number)
                   && number >= min && number <= max;
        }

        /// <summary>
        /// "LicenseStatePremiumTrial" gives "license_state_premium_trial".
        /// </summary>
        public static string ToSnakeCase(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : Regex.Replace(value, "(?<=[a-z0-9])([A-Z])|(?<=[A-Z])([A-Z][a-z])", "_$1$2").ToLowerInvariant();
        }

        /// <summary>
        /// The audience id sent with an in-app message's links: its variant in lower case with
        /// anything but letters and digits as '-', or "missing" when it has none.
        /// </summary>
        public static string ConvertVariantToAudid(this string variant)
        {
            return string.IsNullOrWhiteSpace(variant) ? "missing" : Regex.Replace(variant.Trim().ToLowerInvariant(), "[^a-z0-9]+", "-");
        }

        public static System.Security.SecureString ToSecureString(this string value)
        {
            var secure = new System.Security.SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }
    }
}
