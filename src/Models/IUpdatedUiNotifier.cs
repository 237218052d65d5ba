/*
 * Declares one method that checks and shows the update status and returns a bool.
 */
namespace PelvaZo.Models
{
    public interface IUpdatedUiNotifier
    {
        bool CheckAndShowUpdateStatus();
    }
}
