using PelvaZo.Services.Iris.Models.ControlStatementChain;

namespace PelvaZo.Services.Iris.Interfaces
{
    public interface IIrisCommandService
    {
        /// <summary>Runs the action of a call to action of an in-app message.</summary>
        void Execute(Message message, CallToAction callToAction);
    }
}
