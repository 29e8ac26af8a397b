/*
 * Repeats an action with a fixed pause after a first delay, until the token is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace XREService.Services
{
    public class PeriodicTask
    {
        /// <summary>
        /// The pause starts after each action returns. An exception from the action ends the loop,
        /// and cancellation during a delay ends the task as cancelled.
        /// </summary>
        public static async Task Run(Action action, TimeSpan dueTime, TimeSpan period, CancellationToken cancellationToken)
        {
            //initial wait
            await Task.Delay(dueTime, cancellationToken);

            //loop until cancel
            while (!cancellationToken.IsCancellationRequested) {
                //do your work
                action();

                //wait for next cycle
                await Task.Delay(period, cancellationToken);
            }
        }

        public static Task Run(Action action, TimeSpan dueTime, TimeSpan period)
        {
            return Run(action, dueTime, period, CancellationToken.None);
        }
    }
}
