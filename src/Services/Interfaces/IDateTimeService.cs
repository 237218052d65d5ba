/*
 * Supplies the current time in UTC as one injectable value.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface IDateTimeService
    {
        DateTime UtcNow { get; }
    }
}
