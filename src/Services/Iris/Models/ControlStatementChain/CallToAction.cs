namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    /// <summary>A button of an Iris template; Action names what IrisCommandService runs.</summary>
    public class CallToAction
    {
        public string Name { get; set; }
        public string Action { get; set; }
        public string Url { get; set; }
        /// <summary>Button slot, 1 to 3.</summary>
        public int Position { get; set; }
    }
}
