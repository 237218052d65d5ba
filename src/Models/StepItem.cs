/*
 * Init-only record for one step: its name, ordinal, displayed number, and first/last flags.
 */
namespace PelvaZo.Models
{
    public record StepItem
    {
        public string ItemName { get; init; }
        public int Ordinal { get; init; }
        public int DisplayNumber { get; init; }
        public bool IsFirst { get; init; }
        public bool IsLast { get; init; }
    }
}
