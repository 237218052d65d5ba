/*
 * Supplies the account, trial and support tool addresses the program opens. Each property calls
 * Read every time it is accessed and keeps no cached value, so a changed environment variable
 * takes effect the next time that address is read.
 */
namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The web addresses the program opens, each from an environment variable or its default.
    /// </summary>
    public class EnvironmentService : IEnvironmentService
    {
        public const string MyAccountUrlVariable = "PELVAZO_MY_ACCOUNT_URL";
        public const string PlusTrialUrlVariable = "PELVAZO_PLUS_TRIAL_URL";
        public const string SupportToolUrlVariable = "PELVAZO_SUPPORT_TOOL_URL";

        public string MyAccountURL => Read(MyAccountUrlVariable, "https://account.vendor.example/");
        public string PlusTrialUrl => Read(PlusTrialUrlVariable, "https://store.shop.example/plus-trial");
        public string SupportToolUrl => Read(SupportToolUrlVariable, "https://downloads.example/supporttool");

        public static string Read(string variable, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            // Blank or whitespace-only values count as unset, so "  " falls back to the default,
            // while " x " yields "x".
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
        }
    }
}
