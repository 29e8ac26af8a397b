/*
 * Runs four recurring maintenance jobs against the XREServiceContext database while the host is
 * running. ExecuteAsync starts one PeriodicTask loop per job. Each run opens its own DI scope,
 * resolves a fresh context, queries and writes, and logs what it changed as indented JSON. Ended
 * jobs past the configured history are deleted through JobsController.DeleteJob, and active jobs
 * that stopped updating are reset to Waiting. Expired subscriptions and change rows older than one
 * hour are removed.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XREService.Controllers;
using XREService.Models;

namespace XREService.Services
{
    public class JobObserverService : BackgroundService
    {
        // fields
        private readonly ILogger _logger;
        /// <summary>
        /// Root provider; each run creates and disposes its own scope from it, so a context and its
        /// tracked entities never outlive one run.
        /// </summary>
        private readonly IServiceProvider _provider;

        public JobObserverService(IServiceProvider serviceProvider, ILogger<JobObserverService> logger)
        {
            _provider = serviceProvider;
            _logger = logger;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // With a zero due time the first delay is already complete, so the first CheckEndJob
            // run happens synchronously here, before the next loop is started; the other loops
            // follow in order. Ended jobs and changes are swept hourly, while stale jobs and
            // subscriptions are checked every two minutes.
            var checkJob = PeriodicTask.Run(() => CheckEndJob(), TimeSpan.Zero, TimeSpan.FromHours(1), stoppingToken);
            var observeJob = PeriodicTask.Run(() => ObservedJob(), TimeSpan.Zero, TimeSpan.FromMinutes(2), stoppingToken);
            var checkSubscription = PeriodicTask.Run(() => SubscriptionGC(), TimeSpan.Zero, TimeSpan.FromMinutes(2), stoppingToken);
            var changeGC = PeriodicTask.Run(() => ChangeGC(), TimeSpan.Zero, TimeSpan.FromHours(1), stoppingToken); // every one hour
            // The service's task ends only when all four loops have ended, which after
            // cancellation happens through their cancelled delays.
            return Task.WhenAll(checkJob, observeJob, checkSubscription, changeGC);
        }

        private void CheckEndJob()
        {
            using (_logger.BeginScope(nameof(CheckEndJob))) {
                using (var serviceScope = _provider.CreateScope()) {
                    var services = serviceScope.ServiceProvider;
                    var context = services.GetRequiredService<XREServiceContext>();
                    // SingleOrDefault gives null when no config row exists, and then nothing is
                    // swept this run; it throws if there is more than one row.
                    var config = context.Config.SingleOrDefault();
                    if(config != null) {
                        var jobsLogger = services.GetRequiredService<ILogger<JobsController>>();
                        // Deletion goes through the controller's DeleteJob rather than removing
                        // rows directly here.
                        var jobsController = new JobsController(context, jobsLogger, null, null);
                        // The cutoff is one day beyond DaysKeepHistory. With 30 days kept it is
                        // now minus 31 days, so a job that ended 32 days ago is swept and one that
                        // ended 30 days ago stays.
                        DateTime sweepDateTime = DateTime.UtcNow - TimeSpan.FromDays(config.DaysKeepHistory + 1) ;   // give a little allowance
                        // Jobs without an end time are aged by their last update instead. Only
                        // Finished, Cancelled and Error qualify, so running or waiting jobs are
                        // never swept here.
                        var datas = context.Jobs
                            .Where(x => (x.EndTimeUtc != null) ? (x.EndTimeUtc < sweepDateTime): (x.LastUpdateTimeUtc < sweepDateTime))
                            .Where(x => (x.State == State.Finished) || (x.State == State.Cancelled) || (x.State == State.Error))
                            .ToArray();
                        // The list is logged before deleting; with no matches nothing is logged,
                        // the task array below is empty and WaitAll returns at once.
                        if (datas.Any()) {
                            var objectForSerial = new Dictionary<string, object>(){
                                {"The job is deleted by observer job processing.", datas.Select(x => new { JobId = x.JobId, JobName = x.JobName, State = x.State.ToString() }) }
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogInformation(jsonString);
                        }
                        // One DeleteJob task per job, all started before waiting. The continuation
                        // runs only for deletes that ran to completion, and it logs any result
                        // other than OkResult through the controller's logger.
                        Task[] tasks = datas
                            .Select(x => jobsController.DeleteJob(x.JobId).ContinueWith( t => { if (t.Result is OkResult == false) { jobsLogger.LogError(t.Result.ToString()); } }, TaskContinuationOptions.OnlyOnRanToCompletion))
                            .ToArray();
                        // Blocks until every delete has finished, so the scope and context are not
                        // disposed while they run.
                        Task.WaitAll(tasks);
                    }
                }
            }
        }

        private void ObservedJob()
        {
            using (_logger.BeginScope(nameof(ObservedJob))) {
                using (var serviceScope = _provider.CreateScope()) {
                    var services = serviceScope.ServiceProvider;
                    var context = services.GetRequiredService<XREServiceContext>();
                    var config = context.Config.SingleOrDefault();
                    if (config != null) {
                        var jobsLogger = services.GetRequiredService<ILogger<JobsController>>();
                        var jobsController = new JobsController(context, jobsLogger, null, null);
                        // Matches the two-minute run period: a job in InProgress last updated 3
                        // minutes ago is reset, and one updated 1 minute ago is left alone.
                        DateTime updateDateTime = DateTime.UtcNow - TimeSpan.FromMinutes(2);    // give a little allowance
                        // A null LastUpdateTimeUtc maps to false, so jobs that never recorded an
                        // update are skipped; only InProgress, Loading and Pause count as active.
                        var datas = context.Jobs
                            .Where(x => (x.LastUpdateTimeUtc != null) ? (x.LastUpdateTimeUtc < updateDateTime) : false)
                            .Where(x => (x.State == State.InProgress) || (x.State == State.Loading) || (x.State == State.Pause))
                            .ToArray();
                        foreach (var job in datas) {
                            var oldState = job.State;
                            job.State = State.Waiting; // fail safe
                            var objectForSerial = new Dictionary<string, object>(){
                                {"The state of the job has been changed to Waiting by observer job processing.", new { JobId= job.JobId, JobName = job.JobName, State = oldState.ToString()} },
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogInformation(jsonString);
                        }
                        // All state changes made on the tracked entities in the loop are written
                        // in one SaveChanges; with no matches nothing is written.
                        context.SaveChanges();
                    }
                }
            }
        }

        private void SubscriptionGC()
        {
            using (_logger.BeginScope(nameof(SubscriptionGC))) {
                using(var serviceScope = _provider.CreateScope()) {
                    var services = serviceScope.ServiceProvider;
                    var context = services.GetRequiredService<XREServiceContext>();
                    var now = DateTime.UtcNow;
                    // Expiry must be strictly before the current UTC time. The list is
                    // materialized before the transaction opens, so the removal and the log use
                    // the same entities.
                    var pendings = context.Subscriptions.Where(x => x.Expiry < now);
                    var subscriptions = pendings.ToArray();
                    if(subscriptions.Length == 0) {
                        return;
                    }
                    // Removal and commit share one transaction. On an exception Commit is not
                    // reached and disposing the transaction rolls it back, and the full
                    // subscription list is logged as failed.
                    using(var transaction = context.Database.BeginTransaction()) {
                        try {
                            context.Subscriptions.RemoveRange(subscriptions);
                            context.SaveChanges();
                            transaction.Commit();
                            var objectForSerial = new Dictionary<string, object>(){
                                {"These will be deleted in the expired Subscription delete process.", subscriptions.Select(x => new { SubscriptionId = x.SubscriptionId, Expiry = x.Expiry }).ToArray() }
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogInformation(jsonString);
                        }
                        catch(Exception e) {
                            var objectForSerial = new Dictionary<string, object>(){
                                {"Failed Subscription delete process.", subscriptions }
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogError(e, jsonString);
                        }
                    }
                }
            }
        }

        private void ChangeGC()
        {
            using (_logger.BeginScope(nameof(ChangeGC))) {
                using (var serviceScope = _provider.CreateScope()) {
                    var services = serviceScope.ServiceProvider;
                    var context = services.GetRequiredService<XREServiceContext>();
                    // The transaction is opened before the query, so the early return below
                    // disposes it uncommitted with nothing written.
                    using (var transaction = context.Database.BeginTransaction()) {
                        // Change rows whose DataTime is more than one hour old are removed in
                        // ChangeId order. At 12:00, a row stamped 10:59 goes and one stamped 11:01
                        // stays.
                        var before1Hour = DateTime.UtcNow - TimeSpan.FromHours(1);
                        var targets = context.Changes
                            .Where(c => c.DataTime < before1Hour)
                            .OrderBy(c => c.ChangeId);
                        var changes = targets.ToArray();
                        var numChanges = changes.Length;
                        if (numChanges == 0) {
                            return;
                        }
                        try {
                            context.Changes.RemoveRange(changes);
                            context.SaveChanges();
                            transaction.Commit();
                            // Only the count is logged here, while the subscription sweep logs
                            // each entry.
                            var objectForSerial = new Dictionary<string, object>(){
                                {"These will be deleted in the expired Change delete process.", numChanges }
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogInformation(jsonString);
                        }
                        catch (Exception e) {
                            var objectForSerial = new Dictionary<string, object>(){
                                {"Failed Change delete process.", numChanges }
                            };
                            string jsonString = JsonConvert.SerializeObject(objectForSerial, Formatting.Indented);
                            _logger.LogError(e, jsonString);
                        }
                    }
                }
            }
        }
    }
}
