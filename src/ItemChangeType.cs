namespace PelvaZo
{
    /// <summary>A change to one notification that INotificationsManager subscribers can follow.</summary>
    public enum ItemChangeType
    {
        Create,
        Added,
        InsertedOrModified,
        Read,
        Removed
    }
}
