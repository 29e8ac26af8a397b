/*
 * Routes Microsoft.Extensions.Logging calls to an EventSource named "XRE". The provider creates
 * one logger per category and is registered by the extension methods. Each logger prefixes the
 * message with its scope chain and maps the log level to an event method on the shared
 * XREEventSource.Instance. Critical through Debug levels go to Log-keyword events on the Admin
 * channel, and Trace goes to the Diagnostic keyword and channel. The logger does not call the
 * related-activity events.
 */
using System;
using System.Diagnostics.Tracing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;

namespace XREService.Logging
{
    /// <summary>
    /// Listeners enable the source by this name or Guid, so changing either detaches them from it.
    /// </summary>
    [EventSource(Name = "XRE", Guid = "883B8B20-7B31-424D-BDAE-CAADF404CED5")]
    public sealed class XREEventSource : EventSource
    {
        public class Keywords
        {
            /// <summary>
            /// Keywords use the low bits, below those that EventSource keeps for channels and
            /// sessions, so Log and Diagnostic events can be enabled separately by a listener.
            /// </summary>
            public const EventKeywords Log = (EventKeywords)0x1L;
            /// <summary>
            /// Only the two debug events (Debug and DebugRelatedActivityId) carry this keyword, so
            /// a listener can enable them without the rest.
            /// </summary>
            public const EventKeywords Diagnostic = (EventKeywords)0x2L;
        }

        public class Channel
        {
            public const EventChannel Application = (EventChannel)9;
            public const EventChannel Log = EventChannel.Admin;
            public const EventChannel Diagnostic = EventChannel.Operational;
        }

        public class Task
        {
            public const EventTask XREService = (EventTask)1;
        }

        /// <summary>
        /// The debug events carry this cast level value rather than one of the named EventLevel
        /// members.
        /// </summary>
        public class Level
        {
            public const EventLevel Debug = (EventLevel)16;
        }

        /// <summary>
        /// Both extension methods build their provider around this one instance, so every logger
        /// writes to the same source.
        /// </summary>
        public static readonly XREEventSource Instance = new XREEventSource();

        /// <summary>
        /// Each method's WriteEvent id must equal the id in its Event attribute, or EventSource
        /// reports an error for that event. Null messages are sent as empty strings, so the payload
        /// always holds a string.
        /// </summary>
        [Event(1, Level = EventLevel.Critical, Task = Task.XREService, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void Critical(string message) { WriteEvent(1, message ?? ""); }

        [Event(2, Level = EventLevel.Error, Task = Task.XREService, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void Error(string message) { WriteEvent(2, message ?? ""); }

        [Event(3, Level = EventLevel.Warning, Task = Task.XREService, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void Warning(string message) { WriteEvent(3, message ?? ""); }

        [Event(4, Level = EventLevel.Informational, Task = Task.XREService, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void Informational(string message) { WriteEvent(4, message ?? ""); }

        [Event(5, Level = EventLevel.Verbose, Task = Task.XREService, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void Verbose(string message) { WriteEvent(5, message ?? ""); }

        [Event(6, Level = Level.Debug, Task = Task.XREService, Channel = Channel.Diagnostic, Keywords = Keywords.Diagnostic)]
        public void Debug(string message) { WriteEvent(6, message ?? ""); }

        /// <summary>
        /// EventSource requires the first parameter of an event written with
        /// WriteEventWithRelatedActivityId to be a Guid named relatedActivityId. Event 7 uses the
        /// Receive opcode at LogAlways level, while events 8 to 13 use Send.
        /// </summary>
        [Event(7, Level = EventLevel.LogAlways, Task = Task.XREService, Opcode = EventOpcode.Receive, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void LogAlwaysRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(7, relatedActivityId, new object[]
        {
            message ?? ""
        }); }

        [Event(8, Level = EventLevel.Critical, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void CriticalRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(8, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }

        [Event(9, Level = EventLevel.Error, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void ErrorRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(9, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }

        [Event(10, Level = EventLevel.Warning, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void WarningRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(10, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }

        [Event(11, Level = EventLevel.Informational, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void InformationalRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(11, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }

        [Event(12, Level = EventLevel.Verbose, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = EventChannel.Admin, Keywords = Keywords.Log)]
        public void VerboseRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(12, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }

        [Event(13, Level = Level.Debug, Task = Task.XREService, Opcode = EventOpcode.Send, Channel = Channel.Diagnostic, Keywords = Keywords.Diagnostic)]
        public void DebugRelatedActivityId(Guid relatedActivityId, string message) { WriteEventWithRelatedActivityId(13, relatedActivityId, new object[]
        {
            message ?? ""
        });
        }
    }

    /// <summary>
    /// Keeps a base scope chain holding just the category name, plus a per-flow chain that replaces
    /// it once a scope is opened.
    /// </summary>
    class XREEventSourceLogger : ILogger
    {
        public string CategoryName { get; }
        /// <summary>
        /// Defaults to Information. LogLevel runs from Trace=0 to Critical=5, with None=6.
        /// IsEnabled therefore passes every level at or above this one except None, so Debug and
        /// Trace are dropped until Level is lowered.
        /// </summary>
        public LogLevel Level { get; set; }

        public XREEventSourceLogger(string categoryName, XREEventSource eventSource)
        {
            this.CategoryName = categoryName;
            this.Level = LogLevel.Information;
            this._eventSource = eventSource;
            this._scopes.Add(this.CategoryName);
        }

        private readonly XREEventSource _eventSource;
        private readonly object _lock = new object();
        /// <summary>
        /// This chain is used whenever the current flow has not opened a scope.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _scopes = new System.Collections.Generic.List<string>();
        // Each async flow has its own copy of the chain, so concurrent requests neither see nor
        // drop each other's scopes.
        private readonly System.Threading.AsyncLocal<System.Collections.Generic.List<string>> _flowScopes = new System.Threading.AsyncLocal<System.Collections.Generic.List<string>>();

        /// <summary>
        /// Only string states become scopes; any other state returns the no-op disposable and
        /// leaves the chain as it is. The chain is copied into a new list before the name is
        /// appended, so a list another flow already holds is never changed in place. For example,
        /// for category "Orders", BeginScope("req-1") makes this flow's chain ["Orders", "req-1"].
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            var value = state as string;
            if (value != null)
            {
                lock (_lock)
                {
                    _flowScopes.Value = new System.Collections.Generic.List<string>(_flowScopes.Value ?? _scopes) { value };
                }
                return new ScopeDisposable(EndScope);
            }
            return NoopDisposable.Instance;
        }

        /// <summary>
        /// Runs when the disposable returned by BeginScope is disposed. It replaces the chain with
        /// a shorter copy rather than trimming it in place.
        /// </summary>
        internal void EndScope()
        {
            lock (_lock)
            {
                // Drops the last entry of this flow's chain, so scopes must be disposed in reverse
                // order of opening or the wrong name is dropped.
                _flowScopes.Value = _flowScopes.Value.GetRange(0, _flowScopes.Value.Count - 1);
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None && logLevel >= this.Level;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, System.Func<TState, Exception, string> formatter)
        {
            if (!this.IsEnabled(logLevel))
            {
                return;
            }
            string str = "";

            lock (_lock)
            {
                // With the chain ["Orders", "req-1"] and formatted text "done", the event message
                // is "Orders => req-1:\ndone".
                str += string.Join(" => ", _flowScopes.Value ?? _scopes) + ":\n";
            }
            str += formatter(state, exception);

            // Debug maps to the Verbose event (5), and Trace maps to the Debug event (6) on the
            // Diagnostic keyword and channel. None never reaches this switch because IsEnabled
            // rejects it.
            switch (logLevel)
            {
                case LogLevel.Critical:
                    this._eventSource.Critical(str);
                    break;
                case LogLevel.Error:
                    this._eventSource.Error(str);
                    break;
                case LogLevel.Warning:
                    this._eventSource.Warning(str);
                    break;
                case LogLevel.Information:
                    this._eventSource.Informational(str);
                    break;
                case LogLevel.Debug:
                    this._eventSource.Verbose(str);
                    break;
                case LogLevel.Trace:
                    this._eventSource.Debug(str);
                    break;
            }
        }

        /// <summary>
        /// Ties disposal of a scope back to EndScope on the logger that opened it.
        /// </summary>
        class ScopeDisposable : IDisposable
        {
            private readonly Action _dispose;

            public ScopeDisposable(Action dispose) => _dispose = dispose;

            public void Dispose() => _dispose();
        }

        class NoopDisposable : IDisposable
        {
            public static readonly NoopDisposable Instance = new NoopDisposable();
            public void Dispose()
            {
            }
        }
    }
    public static class XREEventSourceLoggerFactoryExtensions
    {
        /// <summary>
        /// TryAddEnumerable skips the registration when a provider of the same implementation type
        /// is already present, so repeated calls leave one provider.
        /// </summary>
        public static ILoggingBuilder AddXREEventSourceLogger(this ILoggingBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            var provider = new XREEventSourceLoggerProvider(XREEventSource.Instance);
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider>(provider));
            return builder;
        }

        /// <summary>
        /// This overload adds a new provider on each call, with no duplicate check.
        /// </summary>
        public static ILoggerFactory AddXREEventSourceLogger(this ILoggerFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            var provider = new XREEventSourceLoggerProvider(XREEventSource.Instance);
            factory.AddProvider(provider);

            return factory;
        }
    }

    /// <summary>
    /// The alias lets logging configuration name this provider "XREEventSource" when setting level
    /// filters.
    /// </summary>
    [ProviderAlias("XREEventSource")]
    class XREEventSourceLoggerProvider : ILoggerProvider
    {
        private XREEventSource _eventSource;

        public XREEventSourceLoggerProvider(XREEventSource eventSource)
        {
            if (eventSource == null) throw new ArgumentNullException(nameof(eventSource));
            _eventSource = eventSource;
        }

        /// <summary>
        /// Each call makes a fresh logger with its own Level and scope chain, so scopes opened on
        /// one logger never show in another's messages.
        /// </summary>
        public ILogger CreateLogger(string categoryName)
        {
            return new XREEventSourceLogger(categoryName, _eventSource);
        }

        /// <summary>
        /// Nothing is released here, because the event source is the shared static instance and
        /// this provider does not own it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
