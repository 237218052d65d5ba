/*
 * Carries an in-app message's experiment ID, set through Message.Metadata.
 */
namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    public class MessageMetadata
    {
        public string ExperimentId { get; set; }
    }
}
