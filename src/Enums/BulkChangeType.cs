namespace PelvaZo.Enums
{
    /// <summary>A change that applies to every notification at once.</summary>
    public enum BulkChangeType
    {
        MarkedAsReadAll,
        DeletedAll
    }
}
