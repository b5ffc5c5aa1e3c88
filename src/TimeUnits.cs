/*
 * Names time units in ascending size, from seconds to years.
 */
namespace IxviVex
{
    public enum TimeUnits
    {
        SECONDS,
        MINUTES,
        HOURS,
        DAYS,
        WEEKS,
        MONTHS,
        YEARS
    };
}
