/*
 * Checks the service's EventSource logger with a real listener. Two concurrent flows each log
 * inside their own scope, and each message must carry its own flow's scope, not the other's.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xunit;
using XREService.Logging;

namespace XREService.Tests
{
    public class LoggingTests
    {
        /// <summary>A listener of the service's event source that takes only the Log keyword.</summary>
        private sealed class LogKeywordListener : EventListener
        {
            /// <summary>
            /// Events can be written on thread-pool threads, so messages are gathered in a
            /// concurrent queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                // OnEventSourceCreated is called for event sources across the process, so only the
                // one named XRE is enabled; LogAlways as the level lets every level through.
                if (eventSource.Name == "XRE")
                {
                    EnableEvents(eventSource, EventLevel.LogAlways, XREEventSource.Keywords.Log);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                Messages.Enqueue($"{eventData.EventName}: {eventData.Payload[0]}");
            }
        }

        /// <summary>
        /// Two requests at once, each in a scope of its own, through the host's event source logger;
        /// a Diagnostic event does not reach a listener of the Log keyword.
        /// </summary>
        [Fact]
        public async Task EventSourceLoggerKeepsTheScopesOfEachRequestAndTheKeywordsApart()
        {
            using (var listener = new LogKeywordListener())
            using (var factory = new LoggerFactory().AddXREEventSourceLogger())
            {
                var logger = factory.CreateLogger("Category");
                // The semaphores force both scopes to be open together. A opens its scope and
                // waits until B has opened its own; B then waits for A to log and finish before B
                // logs. A scope shared across flows would put B into A's message.
                var aOpened = new SemaphoreSlim(0);
                var bOpened = new SemaphoreSlim(0);
                var a = Task.Run(async () =>
                {
                    using (logger.BeginScope("A"))
                    {
                        aOpened.Release();
                        await bOpened.WaitAsync();
                        logger.LogInformation("in A");
                    }
                });
                await Task.Run(async () =>
                {
                    await aOpened.WaitAsync();
                    using (logger.BeginScope("B"))
                    {
                        bOpened.Release();
                        await a;
                        logger.LogInformation("in B");
                    }
                });
                XREEventSource.Instance.Debug("diagnostic");

                // Each entry reads event name, then category, scope and message. A comes first
                // because B awaits A before logging.
                Assert.Equal(new[] { "Informational: Category => A:\nin A", "Informational: Category => B:\nin B" }, listener.Messages.ToArray());
            }
        }
    }
}
