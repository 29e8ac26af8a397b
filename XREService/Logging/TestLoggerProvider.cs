/*
 * Passes one caller-owned ConcurrentQueue to every logger it creates, so all categories share the
 * same queue.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace XREService.Logging
{
    internal class TestLoggerProvider : ILoggerProvider
    {
        readonly ConcurrentQueue<string> _logs;

        public TestLoggerProvider(ConcurrentQueue<string> logs)
        {
            _logs = logs;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new TestLogger(categoryName, _logs);
        }

        /// <summary>
        /// There is nothing to release, because the queue belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
