using Microsoft.EntityFrameworkCore;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Data
{
    /// <summary>
    /// Stored inside its AdvisorHistory row, one pair of columns per monitored item.
    /// </summary>
    [Owned]
    public class AdvisorItemState
    {
        public ItemState State { get; set; }
        public bool Ignored { get; set; }
    }
}
