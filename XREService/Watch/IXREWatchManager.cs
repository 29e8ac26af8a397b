/*
 * Contract for starting and stopping watching and for reacting to EF Core entity state changes.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace XREService.Watch
{
    public interface IXREWatchManager
    {
		Task StartAsync();

		Task StopAsync();

		void StateChangedHandler(object sender, EntityStateChangedEventArgs e);
    }
}
