// Stands in for the protection engine's security advisor score (a plain in-memory stand-in).
using PelvaZo.Services.Interfaces;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Engine
{
    /// <summary>
    /// The protection score: the share, out of 100, of monitored items in the Ok state or ignored,
    /// so each resolved or ignored item raises it. Recomputed whenever an item changes.
    /// </summary>
    public class TrustedAdvisorScoreService : ITrustedAdvisorScoreService
    {
        private readonly ISecurityAdvisorService _securityAdvisorService;

        public TrustedAdvisorScoreService(ISecurityAdvisorService securityAdvisorService)
        {
            _securityAdvisorService = securityAdvisorService;
            Score = ComputeScore();
            _securityAdvisorService.MonitoredItemChanged += _ =>
            {
                int score = ComputeScore();
                if (score != Score)
                {
                    Score = score;
                    ScoreUpdated?.Invoke(score);
                }
            };
        }

        public event Action<int> ScoreUpdated;

        public int Score { get; private set; }

        public ItemState State => _securityAdvisorService.MonitoredItems.Any(i => i.State == ItemState.Warning && !i.Ignored) ? ItemState.Warning : ItemState.Ok;

        public int LastSeenScore { get; private set; }

        public void UpdateLastSeenScore(int score)
        {
            LastSeenScore = score;
        }

        private int ComputeScore()
        {
            var items = _securityAdvisorService.MonitoredItems.ToList();
            return (int)Math.Round(100.0 * items.Count(i => i.State == ItemState.Ok || i.Ignored) / items.Count);
        }
    }
}
