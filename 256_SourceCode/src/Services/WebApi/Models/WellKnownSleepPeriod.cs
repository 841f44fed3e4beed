/*
 * Sleep choices: for a duration, until a date, or no sleep.
 */
namespace SourceCode.Services.WebApi.Models
{
    public enum WellKnownSleepPeriod
    {
        SleepForAPeriod,
        SleepUntilDate,
        None
    }
}
