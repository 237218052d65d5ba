using System.Linq.Expressions;

namespace PelvaZo.Data.Repositories
{
    /// <summary>Insert-only history of the security advisor item states.</summary>
    public interface IAdvisorRepository
    {
        bool Add(AdvisorHistory entry);
        bool RemoveAll(Expression<Func<AdvisorHistory, bool>> predicate);
    }
}
