/*
 * Init-only record holding one tutorial entry's name, title, description and image key.
 */
namespace PelvaZo.Models
{
    public record TutorialItem
    {
        public string ItemName { get; init; }
        public string Title { get; init; }
        public string Description { get; init; }
        public string ImageKey { get; init; }
    }
}
