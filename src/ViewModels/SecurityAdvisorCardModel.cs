using System.Collections.ObjectModel;
using PelvaZo.Services;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// A card of the security advisor page: the items of one card within one category, at most
    /// one per monitored item.
    /// </summary>
    public class SecurityAdvisorCardModel
    {
        public SecurityAdvisorCardModel(MonitoredCategory category, MonitoredCard card)
        {
            Category = category;
            Card = card;
        }

        public MonitoredCategory Category { get; }
        public MonitoredCard Card { get; }
        public ObservableCollection<SecurityAdvisorItem> Items { get; } = new();

        /// <summary>
        /// Replaces the entry for the same monitored item in place, or adds the item at the end.
        /// </summary>
        public void AddOrUpdateItem(SecurityAdvisorItem item)
        {
            var existing = Items.FirstOrDefault(i => i.Type == item.Type);
            if (existing == null)
            {
                Items.Add(item);
            }
            else if (!ReferenceEquals(existing, item))
            {
                Items[Items.IndexOf(existing)] = item;
            }
        }

        public void RemoveItem(SecurityAdvisorItem item)
        {
            var existing = Items.FirstOrDefault(i => i.Type == item.Type);
            if (existing != null)
            {
                Items.Remove(existing);
            }
        }
    }
}
