/*
 * Picks the subscription renewal link for the active customizations: an AOL customization wins
 * over Yahoo, and with neither present the caller's link is returned unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PelvaZo.Services.Enums;

namespace PelvaZo.Extensions
{
    public static class CustomizationListExtensions
    {
        public static string GetCustomizedRenewLink(this IReadOnlyList<CustomizationType> customizations, string renewLink)
        {
            // Checked first, so a list containing both AOL and Yahoo yields the AOL link.
            if (customizations.Contains(CustomizationType.AOL))
            {
                return "https://links.example/aolsubscriptions";
            }
            if (customizations.Contains(CustomizationType.Yahoo))
            {
                return "https://links.example/yahoosubscriptions";
            }
            return renewLink;
        }
    }
}
