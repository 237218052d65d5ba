// Stands in for the protection engine's type-library enum _ScheduleFrequency (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ScheduleFrequency
    {
        SCHEDULE_FREQUENCY_DAILY = 1
    }
}
