namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    /// <summary>The content of an Iris message: texts, images and up to three buttons.</summary>
    public class Template
    {
        public List<TemplateText> Headers { get; set; }
        public List<TemplateText> Bodies { get; set; }
        public List<Image> Images { get; set; }
        public List<CallToAction> CallsToAction { get; set; }
    }
}
