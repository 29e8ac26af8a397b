/*
 * Lets a logging builder send log output into a caller's queue by registering a singleton provider
 * that wraps that queue.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using XREService.Logging;

namespace XREService.Logging
{
    public static class TestLoggerFactoryExtensions
    {
        public static ILoggingBuilder AddTestLogger(this ILoggingBuilder builder, ConcurrentQueue<string> logs)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            var provider = new TestLoggerProvider(logs);
            // TryAddEnumerable skips a descriptor whose implementation type is already registered,
            // so a second call with another queue adds nothing.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider>(provider));

            return builder;
        }
    }
}
