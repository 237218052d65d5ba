/*
 * Returns DateTime.UtcNow afresh on every read of UtcNow.
 */
namespace PelvaZo.Services.Interfaces
{
    public class DateTimeService : IDateTimeService
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
