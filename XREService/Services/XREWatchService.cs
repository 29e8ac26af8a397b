/*
 * Hosts the watch manager and runs queued background work items one at a time. ExecuteAsync starts
 * the manager, then dequeues and awaits items from BackgroundTaskQueue until cancellation or a
 * stop marker. StopAsync enqueues that marker and waits on a semaphore that ExecuteAsync releases
 * after stopping the manager. BackgroundTaskQueue pairs a concurrent queue with a semaphore that
 * counts its items.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using XREService.Models;
using XREService.Watch;

namespace XREService.Services
{
    /// <summary>
    /// service for xre request watching (auto start service invokes BackgroundService)
    /// </summary>
    public class XREWatchService : BackgroundService
    {
        // fields
        private readonly ILogger _logger;
        private readonly IXREWatchManager _watchManager;
        /// <summary>
        /// Released once, in ExecuteAsync's finally block after the watch manager has stopped;
        /// StopAsync waits on it.
        /// </summary>
        private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
        /// <summary>
        /// Set by the marker item from StopAsync and checked before each dequeue.
        /// </summary>
        private bool _bStopping = false;

        // constructor
        public XREWatchService(IXREWatchManager watchManager, IBackgroundTaskQueue taskQueue, ILoggerFactory loggerFactory)
        {
            (_watchManager, TaskQueue) = (watchManager, taskQueue);
            _logger = loggerFactory.CreateLogger<XREWatchService>();
        }

        // properties
        public IBackgroundTaskQueue TaskQueue { get; }

        /// <summary>
        /// ja:バックグラウンド作業の本質
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <remarks>
        /// en:The essence of background work
        /// </remarks>
        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("XREWatchService is starting.");

            await _watchManager.StartAsync();
			try {
                while (!cancellationToken.IsCancellationRequested && !_bStopping)
                {
                    // Waits until an item is queued; cancellation throws
                    // OperationCanceledException, which the outer catch absorbs.
                    var workItem = await TaskQueue.DequeueAsync(cancellationToken);

                    try
                    {
                        await workItem(cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // A failing item is logged, and the loop goes on to the next one.
                        _logger.LogError(ex, "Error occurred executing workItem.");
                    }
                }
            } catch(OperationCanceledException) { // ignore
            } finally {
                _logger.LogInformation("XREWatchService is stopping.");
                await _watchManager.StopAsync();
                _signal.Release();
            }
		}

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // The queue is first-in first-out with one consumer, so this marker runs after every
            // item queued before it; the loop then exits on its next check.
            Func<CancellationToken, Task> lastItem = _ => { _bStopping = true; return Task.CompletedTask; };
            TaskQueue.QueueBackgroundWorkItem(lastItem);
            await _signal.WaitAsync();
		}
    }

	/// <summary>
	/// Task queue 
	/// </summary>
	public class BackgroundTaskQueue : IBackgroundTaskQueue
    {
		private System.Collections.Concurrent.ConcurrentQueue<Func<CancellationToken, Task>> _workItems = new System.Collections.Concurrent.ConcurrentQueue<Func<CancellationToken, Task>>();
		/// <summary>
		/// The count equals the number of queued items. Release follows Enqueue, so a woken
		/// consumer always finds an item to dequeue.
		/// </summary>
		private SemaphoreSlim _signal = new SemaphoreSlim(0);

		public void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException(nameof(workItem));
            }

            _workItems.Enqueue(workItem);
            _signal.Release();
        }

        public async Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken)
        {
            await _signal.WaitAsync(cancellationToken);
            _workItems.TryDequeue(out var workItem);
            return workItem;
        }
    }
}
