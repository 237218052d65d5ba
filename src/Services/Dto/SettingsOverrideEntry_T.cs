namespace PelvaZo.Services.Dto
{
    /// <summary>
    /// An administrator override of a setting: Value applies only while Enabled is set.
    /// </summary>
    public class SettingsOverrideEntry<T>
    {
        public bool Enabled { get; set; }
        public T Value { get; set; }
    }
}
