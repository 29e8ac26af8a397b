/*
 * Seeds one database with jobs, subscriptions and changes on both sides of each sweep's cut-off,
 * then starts the service on it. It waits for the log line of each sweep and then checks, in a new
 * scope, which rows were deleted, reset or left alone. The waits matter because the sweeps run as
 * background work after the host starts, so reading earlier could still see the seeded state.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Xunit;
using XREService.Models;

namespace XREService.Tests
{
    /// <summary>JobObserverService runs each sweep at start, on what the database holds then.</summary>
    public class SweepTests
    {
        /// <summary>
        /// Each job gets its own Source whose paths come from the name, e.g. "stalled" gives
        /// "/stalled" and "stalled".
        /// </summary>
        private static Job NewJob(string name, State state, DateTime? end, DateTime lastUpdate)
        {
            return new Job { JobName = name, State = state, EndTimeUtc = end, LastUpdateTimeUtc = lastUpdate, Source = new Source { OriginalPath = "/" + name, DisplayPath = name } };
        }

        [Fact]
        public void SweepsDeleteOldEndedJobsExpiredSubscriptionsAndOldChangesAndResetStalledJobs()
        {
            var now = DateTime.UtcNow;
            using (var host = new TestHost(context =>
            {
                // The seed edits the Config row that DbInitializer has already created, so
                // Single() finds exactly one; two days is the history window the job sweep runs
                // with.
                context.Config.Single().DaysKeepHistory = 2;
                // "stalled" is InProgress and was last updated three minutes ago, while "running"
                // is Loading and was updated just now; only the first is expected to be reset.
                context.Jobs.AddRange(
                    NewJob("oldFinished", State.Finished, now.AddDays(-3.5), now),
                    NewJob("oldCancelled", State.Cancelled, null, now.AddDays(-4)),
                    NewJob("recentError", State.Error, now.AddDays(-2.5), now.AddDays(-4)),
                    NewJob("oldWaiting", State.Waiting, now.AddDays(-9), now.AddDays(-9)),
                    NewJob("stalled", State.InProgress, null, now.AddMinutes(-3)),
                    NewJob("running", State.Loading, null, now));
                // One subscription expired a minute ago and the other expires in a minute, so
                // exactly one should survive.
                context.Subscriptions.AddRange(new Subscription { Expiry = now.AddMinutes(-1) }, new Subscription { Expiry = now.AddMinutes(1) });
                // One change is two hours old and the other is current; only "old" is expected to
                // go.
                context.Changes.AddRange(new Change { DataTime = now.AddHours(-2), KeyPath = "old" }, new Change { DataTime = now, KeyPath = "new" });
            }))
            {
                host.WaitForLog("The job is deleted by observer job processing.");
                host.WaitForLog("The state of the job has been changed to Waiting by observer job processing.");
                host.WaitForLog("These will be deleted in the expired Subscription delete process.");
                host.WaitForLog("These will be deleted in the expired Change delete process.");

                using (var context = host.NewContext())
                {
                    // Expected survivors, sorted by name: oldFinished and oldCancelled are gone,
                    // while the Waiting, Error, Loading and reset jobs remain.
                    Assert.Equal(new[] { "oldWaiting", "recentError", "running", "stalled" }, context.Context.Jobs.Select(x => x.JobName).OrderBy(x => x));
                    // Logs are loaded explicitly so the reset's single log entry can be checked.
                    var stalled = context.Context.Jobs.Include(x => x.Logs).Single(x => x.JobName == "stalled");
                    Assert.Equal(State.Waiting, stalled.State);
                    Assert.Equal("Time-out", stalled.Logs.Single().Content);
                    Assert.Equal(State.Loading, context.Context.Jobs.Single(x => x.JobName == "running").State);
                    Assert.True(context.Context.Subscriptions.Single().Expiry > now);
                    Assert.DoesNotContain(context.Context.Changes, x => x.KeyPath == "old");
                    Assert.Contains(context.Context.Changes, x => x.KeyPath == "new");
                }
            }
        }
    }
}
