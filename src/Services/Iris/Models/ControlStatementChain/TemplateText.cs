namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    /// <summary>A header or body text of an Iris template.</summary>
    public class TemplateText
    {
        public string Name { get; set; }
    }
}
