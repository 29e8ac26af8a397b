/*
 * Supplies the in-memory XREWatchMock in place of the native loader, and reports every ping as
 * valid. Each CreateXREWatch call builds a new mock with its own empty state.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using XREWatchLib;

namespace XREService.Watch
{
    public class XREWatchMockProvider : IXREWatchProvider
    {
        private readonly ILogger<XREWatchMock> _logger;

        public XREWatchMockProvider(ILogger<XREWatchMock> logger)
        {
            _logger = logger;
        }

        public IXREWatch CreateXREWatch()
        {
            return new XREWatchMock(_logger);
        }

        public Task<bool> PingAsync()
        {
            return Task.FromResult(true);
        }
    }
}
