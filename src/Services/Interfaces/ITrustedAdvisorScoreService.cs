using PelvaZo.Core;

namespace PelvaZo.Services.Interfaces
{
    public interface ITrustedAdvisorScoreService
    {
        event Action<int> ScoreUpdated;
        int Score { get; }
        /// <summary>Worst state among the monitored items that are not ignored.</summary>
        SecurityAdvisorEnums.ItemState State { get; }
        /// <summary>The score the user last saw, kept for the change animation.</summary>
        int LastSeenScore { get; }
        void UpdateLastSeenScore(int score);
    }
}
