/*
 * Each property looks its string up again on every read, so a language change shows the next time
 * it is read. The key is the property's own name, taken with nameof, so renaming a property also
 * changes the key it looks up.
 */
using PelvaZo.Services;

namespace PelvaZo.Resources
{
    /// <summary>
    /// Typed access to a few UI strings; callers also use the property names as translation keys.
    /// </summary>
    public static class UIResources
    {
        public static string Application => TranslationService.GetValue(nameof(Application));
        public static string Cancel => TranslationService.GetValue(nameof(Cancel));
        public static string ConfirmMoveToBypassVpn => TranslationService.GetValue(nameof(ConfirmMoveToBypassVpn));
        public static string ConfirmMoveToRequireVpn => TranslationService.GetValue(nameof(ConfirmMoveToRequireVpn));
        public static string InvalidIPv4 => TranslationService.GetValue(nameof(InvalidIPv4));
        public static string InvalidPort => TranslationService.GetValue(nameof(InvalidPort));
        public static string RuleConflict => TranslationService.GetValue(nameof(RuleConflict));
        public static string SelectRule => TranslationService.GetValue(nameof(SelectRule));
        public static string Yes => TranslationService.GetValue(nameof(Yes));
    }
}
