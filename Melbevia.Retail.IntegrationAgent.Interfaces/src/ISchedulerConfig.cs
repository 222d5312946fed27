/*
 * Mutable scheduling settings: a cron flag and expression alongside start delay and interval
 * values in minutes.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    public interface ISchedulerConfig
    {
        bool UseCronSchedule { get; set; }
        string CronSchedule { get; set; }

        int StartDelayMinutes { get; set; }
        int IntervalMinutes { get; set; }
        bool IntervalRunImmediately { get; set; }
    }
}
