using System;
using System.Collections.Generic;
using System.Threading;
using NCrontab;

namespace Melbevia.Retail.IntegrationAgent.Platform.Scheduling
{
    /// <summary>
    /// Runs scheduled jobs (e.g. IServiceModule.Execute) on pool threads, by interval or by cron schedule.
    /// One scheduler per AppDomain: jobs may be added before or after Start; none runs while the scheduler is stopped.
    /// A job's next run is timed from the end of its last run, so runs of one job never overlap.
    /// </summary>
    public class SystemScheduler
    {
        private static readonly SystemScheduler s_Instance = new SystemScheduler();

        [GuardedBy("self")]
        private readonly Dictionary<string, ScheduledJob> _jobs = new Dictionary<string, ScheduledJob>();

        private bool _isStarted;

        private static ILogger _logger;

        public static SystemScheduler Instance
        {
            get { return s_Instance; }
        }

        public bool IsStarted
        {
            get { return _isStarted; }
        }

        /// <summary>
        /// Schedules a job by interval: first run after startDelay (plus one interval unless runImmediately), then every interval.
        /// </summary>
        public void ScheduleJob(string jobName, WaitCallback execute, object state, TimeSpan startDelay, TimeSpan interval, bool runImmediately)
        {
            AddJob(new ScheduledJob(jobName, execute, state, null, interval, startDelay + (runImmediately ? TimeSpan.Zero : interval)));
        }

        /// <summary>
        /// Schedules a job by a crontab expression ("minute hour day month weekday"): runs at each occurrence after startDelay.
        /// </summary>
        public void ScheduleJob(string jobName, WaitCallback execute, object state, TimeSpan startDelay, string cronSchedule)
        {
            AddJob(new ScheduledJob(jobName, execute, state, CrontabSchedule.Parse(cronSchedule), TimeSpan.Zero, startDelay));
        }

        /// <summary>
        /// Removes a job; a run in progress finishes, no further run starts.
        /// </summary>
        public void UnscheduleJob(string jobName)
        {
            lock (_jobs)
            {
                ScheduledJob job;
                if (_jobs.TryGetValue(jobName, out job))
                {
                    job.Timer.Dispose();
                    _jobs.Remove(jobName);
                }
            }
        }

        public void Start()
        {
            lock (_jobs)
            {
                if (!_isStarted)
                {
                    _isStarted = true;
                    foreach (var job in _jobs.Values)
                        Arm(job, job.FirstDelay);
                }
            }
        }

        public void Stop()
        {
            lock (_jobs)
            {
                _isStarted = false;
                foreach (var job in _jobs.Values)
                    job.Timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void AddJob(ScheduledJob job)
        {
            UnscheduleJob(job.Name);

            lock (_jobs)
            {
                job.Timer = new Timer(Run, job, Timeout.Infinite, Timeout.Infinite);
                _jobs.Add(job.Name, job);
                if (_isStarted)
                    Arm(job, job.FirstDelay);
            }
            Log.Info("Scheduled job {0} ({1})", job.Name, job.Cron != null ? job.Cron.ToString() : "every " + job.Interval);
        }

        private void Run(object state)
        {
            var job = (ScheduledJob)state;
            try
            {
                job.Execute(job.State);
            }
            catch (Exception ex)
            {
                Log.LogException(String.Format("Scheduled job {0}", job.Name), ex);
            }

            lock (_jobs)
            {
                ScheduledJob current;
                if (_isStarted && _jobs.TryGetValue(job.Name, out current) && current == job)
                    Arm(job, job.Interval);
            }
        }

        // must be called under lock (_jobs)
        private void Arm(ScheduledJob job, TimeSpan delay)
        {
            if (job.Cron != null)
            {
                DateTime now = DateTime.Now;
                delay = job.Cron.GetNextOccurrence(now + delay) - now;
            }
            job.Timer.Change((long)Math.Max(0, delay.TotalMilliseconds), Timeout.Infinite);
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }

        private class ScheduledJob
        {
            public ScheduledJob(string name, WaitCallback execute, object state, CrontabSchedule cron, TimeSpan interval, TimeSpan firstDelay)
            {
                Name = name;
                Execute = execute;
                State = state;
                Cron = cron;
                Interval = interval;
                FirstDelay = firstDelay;
            }

            public string Name { get; private set; }
            public WaitCallback Execute { get; private set; }
            public object State { get; private set; }
            public CrontabSchedule Cron { get; private set; }
            public TimeSpan Interval { get; private set; }
            public TimeSpan FirstDelay { get; private set; }
            public Timer Timer { get; set; }
        }
    }
}
