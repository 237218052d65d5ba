/*
 * Holds the three web addresses the program opens, as read-only strings.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface IEnvironmentService
    {
        string MyAccountURL { get; }
        string PlusTrialUrl { get; }
        string SupportToolUrl { get; }
    }
}
