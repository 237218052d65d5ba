using Draberia.Protection.Interop;

namespace PelvaZo.Models.NotificationModels
{
    /// <summary>
    /// Client type ranges of the clean service. Clients at or above Random are not this UI's own
    /// (they come after SCANNER_CLIENT), so their clean results are announced by notification.
    /// </summary>
    public static class MB5ClientType
    {
        public const _ClientType Random = _ClientType.SCANNER_CLIENT + 1;
    }
}
