/*
 * Keeps a job's timestamps, worker assignment and history log in step with changes to its State by
 * hooking Entity Framework Core change tracking. InstallUpdateState attaches a handler to a
 * context's StateChanged event. When a tracked entity first becomes Modified, the handler reads
 * the original and current values of its State property and passes them to UpdateState.
 * UpdateState records start and end times, then picks a case by the old and new state, resets
 * fields such as progress, ProcessBy and IpAddress, and appends a Log entry with one of the fixed
 * texts. For some requests it replaces the new state itself: a cancel on an idle job becomes
 * Cancelled and an incomplete finish becomes Error. The class holds no state of its own, so every
 * effect lands on the tracked Job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;


namespace XREService.Models
{
    public static class ChangeTracker
    {
        /// <summary>
        /// Fixed texts written to Log.Content; the failure and success entries may have " : " and
        /// the rendered result appended to them.
        /// </summary>
        private const string LOGMESSAGE_JOBREGISTRATION = "Registration";
        private const string LOGMESSAGE_FAILURE         = "Failure";
        private const string LOGMESSAGE_CANCEL          = "Cancel";
        private const string LOGMESSAGE_SUCCESS         = "Success";
        private const string LOGMESSAGE_JOBUPDATE       = "Information update";
        private const string LOGMESSAGE_JOBREREGISTRATION = "Re-registration";
        private const string LOGMESSAGE_STARTRENDERING  = "Start rendering";
        private const string LOGMESSAGE_TIMEOUT         = "Time-out";
        private const string LOGMESSAGE_JOBSTOP         = "Stop";
        private const string LOGMESSAGE_JOBPAUSE        = "Pause";
        private const string LOGMESSAGE_JOBRESUMPTION   = "Resumption";
        private const string LOGMESSAGE_WARNING         = "Warning";
        private const string LOGMESSAGE_CANCELLING      = "Cancelling";

        /// <summary>
        /// Runs only when a tracked job goes from Unchanged to Modified, that is, on its first edit
        /// since being loaded or saved.
        /// </summary>
        private static void StateChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            if(e.OldState == EntityState.Unchanged && e.NewState == EntityState.Modified)
            {
                // Any modified entity that has no State property is ignored.
                var propertyEntry = e.Entry.Properties.FirstOrDefault(x => x.Metadata.Name == nameof(Job.State));
                // The handler fires on the first edit of any property, so State may be unchanged
                // here; most same-state pairs then match no case in UpdateState and add nothing.
                if(null != propertyEntry)
                {
                    // The cast requires that the entity owning a property named State is a Job;
                    // any other such entity type would make it throw.
                    var job = (Job)propertyEntry.EntityEntry.Entity;
                    // OriginalValue is the value tracked since the entity was loaded or last
                    // saved, so the two values together give the transition, e.g. Waiting to
                    // InProgress.
                    var originalState = (State)propertyEntry.OriginalValue;
                    var currentState = (State)propertyEntry.CurrentValue;

                    UpdateState(job, originalState, currentState);
                }
            }
        }

        /// <summary>
        /// Setting the entry to Modified makes EF Core save every property of the job, not only
        /// those it detected as changed, and raises StateChanged if the entry was Unchanged.
        /// </summary>
        private static async Task SaveChangesAsync(XREServiceContext context, Job job)
        {
            context.Entry(job).State = EntityState.Modified;
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Adjusts job timestamps and appends a history log for a State change; returns true when
        /// the transition is recognised.
        /// </summary>
        private static bool UpdateState(Job job, State original, State current)
        {
            // One timestamp is taken per call, so start, end and creation times set in the same
            // call are equal.
            var now = DateTime.UtcNow;

            //Start
            if(original != State.Loading && current == State.Loading)
            {
                job.StartTimeUtc = now;
            }
            

            //Finish
            if(original != State.Cancelled && original != State.Error && original != State.Finished &&
                (current == State.Cancelled || current == State.Error || current == State.Finished))
            {
                job.EndTimeUtc = now;
            }

            // A null Logs collection is replaced so the Add calls below cannot throw.
            if (job.Logs == null)
                job.Logs = new List<Log>();

            // Cases are chosen by the old state first and the new state second; each recognised
            // pair returns true right after adding exactly one log entry.
            switch (original)
            {
                case State.Waiting:
                    switch (current)
                    {
                        case State.InProgress:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_STARTRENDERING });
                            return true;
                        case State.Stop:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBSTOP });
                            return true;
                        case State.Cancelling:
                            // A waiting job has no running work, so cancelling completes at once
                            // as Cancelled instead of staying in Cancelling.
                            job.State = State.Cancelled;
                            // current is still Cancelling in this call, so the finish check above
                            // did not run and the end time has to be set here.
                            job.EndTimeUtc = now;
                            if(null != job.Detail)
                            {
                                // Clearing IpAddress releases the job's worker assignment; every
                                // path that ends or resets the job does this.
                                job.Detail.IpAddress = "";
                            }

                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCEL });
                            return true;
                    }
                    // Any other target from Waiting, such as Loading, adds no log and returns
                    // false, though the start check may already have set StartTimeUtc.
                    break;
                case State.Loading:
                case State.InProgress:
                    switch (current)
                    {
                        case State.Waiting:
                            // A return to Waiting from active work is treated as a time-out:
                            // progress resets to 0 of 1 and timings and worker are cleared so the
                            // job can be picked up again.
                            job.Progress.Numerator = 0;
                            job.Progress.Denominator = 1;
                            job.StartTimeUtc = null;
                            job.EndTimeUtc = null;
                            job.ProcessBy = "";
                            if(null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            job.Logs.Add(new Log { Category = LogCategory.Error, Content = LOGMESSAGE_TIMEOUT });
                            return true;
                        case State.Finished:
                        case State.Error:
                            // On Finished the finish check above has already set EndTimeUtc, and
                            // it stays set even when the state is turned into Error below.
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }

                            // The denominator is checked so a zero value gives progress 0 instead
                            // of dividing by zero; e.g. 3 of 4 is 0.75.
                            var progress = job.Progress.Denominator > 0 ? job.Progress.Numerator * 1.0 / job.Progress.Denominator : 0;
                            if (current == State.Finished && progress < 1.0)
                            {
                                // A Finished report with incomplete progress is turned into Error,
                                // e.g. 9 of 10 done still counts as a failure.
                                job.State = State.Error;
                                job.Logs.Add(new Log { Category = LogCategory.Error, Content = LOGMESSAGE_FAILURE });
                                return true;
                            }
                            else
                            {
                                // Error always logs as a failure; Finished only reaches here with
                                // progress of at least 1, e.g. 4 of 4, and logs as a success.
                                var log = current != State.Finished ? new Log { Category = LogCategory.Error, Content = LOGMESSAGE_FAILURE } :
                                                new Log { Category = LogCategory.Success, Content = LOGMESSAGE_SUCCESS };
                                if (null != job.RenderedResult)
                                {
                                    // The rendered result is appended to the log text when
                                    // present, e.g. "Success : <result>".
                                    log.Content = log.Content + " : " + job.RenderedResult;
                                }
                                job.Logs.Add(log);
                                return true;
                            }
                        case State.Cancelling:
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            // A cancel request on running work sets EndTimeUtc now, though the
                            // state stays Cancelling until the worker confirms.
                            job.EndTimeUtc = now;
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCELLING });
                            return true;
                        case State.Stop:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBSTOP });
                            return true;
                        case State.Pause:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBPAUSE });
                            return true;
                    }
                    // Other targets from Loading or InProgress, such as Loading itself, add
                    // nothing and return false.
                    break;
                case State.Finished:
                case State.Cancelled:
                case State.Error:
                    switch (current)
                    {
                        // Resetting a finished, cancelled or failed job repeats the time-out reset
                        // but also renews the creation time and logs a successful re-registration.
                        case State.Waiting:
                            job.Progress.Numerator = 0;
                            job.Progress.Denominator = 1;
                            job.StartTimeUtc = null;
                            job.EndTimeUtc = null;
                            job.ProcessBy = "";
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }

                            // Re-registration moves CreationTimeUtc to now, so the job is dated as
                            // newly queued.
                            job.CreationTimeUtc = now; //Re-register
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBREREGISTRATION });
                            return true;
                        // Only Finished or Error can change to Cancelled here; the finish check
                        // skipped them because the old state was already final, so the end time is
                        // set in this case.
                        case State.Cancelled:
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            job.EndTimeUtc = now;
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCEL });
                            return true;
                    }
                    break;
                case State.Cancelling:
                    if (current == State.Cancelled)
                    {
                        if (null != job.Detail)
                        {
                            job.Detail.IpAddress = "";
                        }

                        // The end time written at the cancel request is replaced with this call's
                        // time, the same value the finish check above has already stored.
                        job.EndTimeUtc = now;
                        job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCEL });
                        return true;
                    }
                    // Any other target from Cancelling, such as Error, adds no log and returns
                    // false, though the finish check may already have set the end time.
                    break;
                case State.Pause:
                    switch (current)
                    {
                        case State.Waiting:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBRESUMPTION });
                            return true;
                        case State.Error:
                            // RenderedResult is added without a null check; in C# a null string
                            // concatenates as empty, giving "Failure : ".
                            job.Logs.Add(new Log { Category = LogCategory.Error, Content = LOGMESSAGE_FAILURE + " : " + job.RenderedResult });
                            return true;
                        case State.InProgress:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_STARTRENDERING });
                            return true;
                        case State.Stop:
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBSTOP });
                            return true;
                        case State.Cancelling:
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            // As with running work, a cancel request on a paused job records the
                            // end time while the state stays Cancelling.
                            job.EndTimeUtc = now;
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCELLING });
                            return true;
                    }
                    break;
                case State.Stop:
                    switch (current)
                    {
                        // Restarting a stopped job applies the full re-registration reset,
                        // including a new creation time, but logs it as a resumption.
                        case State.Waiting:
                            job.Progress.Numerator = 0;
                            job.Progress.Denominator = 1;
                            job.StartTimeUtc = null;
                            job.EndTimeUtc = null;
                            job.ProcessBy = "";
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            job.CreationTimeUtc = now; //Re-register
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_JOBRESUMPTION });
                            return true;
                        case State.Cancelling:
                            // A stopped job is not running, so a cancel request finishes
                            // immediately as Cancelled.
                            job.State = State.Cancelled;
                            // current is Cancelling, so the finish check above did not run; the
                            // end time is set here to match the immediate Cancelled state.
                            job.EndTimeUtc = now;
                            if (null != job.Detail)
                            {
                                job.Detail.IpAddress = "";
                            }
                            job.Logs.Add(new Log { Category = LogCategory.Success, Content = LOGMESSAGE_CANCEL });
                            return true;
                    }
                    break;
            }

            // Unlisted transitions change no logs and report false.
            return false;
        }

        /// <summary>
        /// Subscribes to the context's change tracker so every later State change on a job updates
        /// timestamps and history before saving.
        /// </summary>
        public static void InstallUpdateState(XREServiceContext context)
        {
            // Each call adds the handler again, so subscribing twice to one context would run
            // UpdateState twice per change and add each log entry twice; call it once per context.
            context.ChangeTracker.StateChanged += StateChangedHandler;
        }
    }
}
