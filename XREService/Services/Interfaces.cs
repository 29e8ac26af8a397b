/*
 * Contracts for mockable file and directory operations and for a background work queue whose items
 * take a cancellation token and are dequeued asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace XREService.Services
{
    public interface ISystemIOOperation
    {
        Boolean File_Exists(String path);
        void Directory_Delete(String path, Boolean recursive);
    }

    public interface IBackgroundTaskQueue
    {
        void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem);

        Task<Func<CancellationToken, Task>> DequeueAsync(CancellationToken cancellationToken);
    }
}
