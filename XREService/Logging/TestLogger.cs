/*
 * Captures each log call as a text line in a queue the caller supplies, prefixed by the category
 * and a colon. Every level is enabled and scopes do nothing, and the generic form takes its type
 * argument's full name as the category.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace XREService.Logging
{
    public class TestLogger : ILogger
    {
        private readonly string _categoryName;
        private readonly ConcurrentQueue<string> _logs;

        public TestLogger(string categoryName, ConcurrentQueue<string> logs)
        {
            _categoryName = categoryName;
            // Only the queue is null-checked; it is kept by reference, so its owner sees each
            // entry as soon as it is added.
            _logs = logs ?? throw new ArgumentNullException(nameof(logs));
        }

        public IDisposable BeginScope<TState>(TState state) => NoopDisposable.Instance;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter
        )
        {
            string message = formatter(state, exception);
            // Category "Jobs" with message "started" enqueues "Jobs: started"; a null category
            // leaves nothing before the colon.
            _logs.Enqueue(_categoryName + ": " + message);
        }

        private class NoopDisposable : IDisposable
        {
            public static readonly NoopDisposable Instance = new NoopDisposable();

            public void Dispose()
            {
            }
        }
    }

    public class TestLogger<T> : TestLogger, ILogger<T>
    {
        public TestLogger(ConcurrentQueue<string> logs) : base(typeof(T).FullName, logs)
        {
        }
    }
}
