/*
 * Implements the watch manager as a no-op: starting and stopping complete at once and state-change
 * events are ignored.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Threading.Tasks;

namespace XREService.Watch
{
    public class XREWatchManagerMock : IXREWatchManager
    {
        public Task StartAsync()
        {
            return Task.CompletedTask;
        }

        public void StateChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            return;
        }

        public Task StopAsync()
        {
            return Task.CompletedTask;
        }
    }
}
