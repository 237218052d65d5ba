namespace PelvaZo.Data
{
    /// <summary>
    /// One stored settings model (IMBSettings): its type's full name and the model as JSON.
    /// </summary>
    public class SettingsDocument
    {
        public string Id { get; set; }
        public string Json { get; set; }
    }
}
