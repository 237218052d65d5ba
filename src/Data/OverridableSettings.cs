namespace PelvaZo.Data
{
    /// <summary>
    /// A setting value forced from outside the UI. Value is text: "true"/"false" or an enum name.
    /// </summary>
    public class OverridableSettings
    {
        public int Id { get; set; }
        public OverrideSetting Type { get; set; }
        public bool Enabled { get; set; }
        public string Value { get; set; }
    }
}
