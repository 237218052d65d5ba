using System.Linq.Expressions;
using PelvaZo.Services.Metrics;

namespace PelvaZo.Data.Repositories
{
    /// <summary>Analytics events waiting to be sent. Each method returns false instead of throwing when the database fails.</summary>
    public interface IAmplitudeRepository
    {
        bool Add(AmplitudeEvent amplitudeEvent);
        /// <summary>The matching events in pages of pageSize; Success is false for a page that could not be read.</summary>
        IEnumerable<(bool Success, List<AmplitudeEvent> Result)> GetAllPaged(int pageSize, Expression<Func<AmplitudeEvent, bool>> predicate);
        /// <summary>A null predicate removes every event.</summary>
        bool RemoveAll(Expression<Func<AmplitudeEvent, bool>> predicate);
    }
}
