/*
 * Uses the process-wide SystemScheduler instance to check that a scheduled job does not run before
 * Start, and that after Start it runs at least three times on a 100 ms interval.
 */
using System;
using System.Threading;
using Melbevia.Retail.IntegrationAgent.Platform.Scheduling;
using Xunit;

public class SystemSchedulerTests
{
    [Fact]
    public void RunsAScheduledJobOnItsIntervalOnlyWhileStarted()
    {
        int runs = 0;
        var scheduler = SystemScheduler.Instance;
        // Zero start delay and a 100 ms interval; runs is incremented with Interlocked because the
        // job runs on a scheduler thread.
        scheduler.ScheduleJob("test:interval", state => Interlocked.Increment(ref runs), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(100), false);
        try
        {
            Thread.Sleep(300);
            Assert.Equal(0, runs);

            scheduler.Start();
            // Polls for at most 50 × 100 ms = 5 s, and stops early once three runs are seen.
            for (int i = 0; i < 50 && runs < 3; i++)
                Thread.Sleep(100);
            Assert.True(runs >= 3, "runs: " + runs);
        }
        finally
        {
            // The instance is shared, so the job is removed and the scheduler stopped even when an
            // assertion fails.
            scheduler.UnscheduleJob("test:interval");
            scheduler.Stop();
        }
    }
}
