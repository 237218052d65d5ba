using PelvaZo.Services.Iris.Models.ControlStatementChain;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>In-app messages placed at a target id (a spot in the UI such as the scan summary drawer).</summary>
    public interface IIrisTargetService
    {
        bool TryGetActiveTarget(int targetId, out Template template, out Message message);
        bool TryGetTemplateFromMessage(Message message, out Template template);
        void TargetWasShown(int targetId);
        void ToasterMessageClosed(string messageId);
    }
}
