/*
 * Creates watch objects from XREWatchLib and pings asynchronously, returning a Boolean.
 */
using System;
using System.Threading.Tasks;

namespace XREService.Watch
{
    public interface IXREWatchProvider
    {
        XREWatchLib.IXREWatch CreateXREWatch();
        Task<Boolean> PingAsync();
    }
}
