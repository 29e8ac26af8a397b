/*
 * Obtains the native watch object through XREWatchLoader and runs its licence ping, caching the
 * ping verdict. CreateXREWatch turns a non-zero result code into an exception, which it logs at
 * critical level and rethrows. PingAsync keeps one cached task under a fixed key for five minutes,
 * so calls inside that window reuse a single Ping. _PingAsync maps the result code to true, to
 * false, or to a logged failure that ends the process.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using XREWatchLib;

namespace XREService.Watch
{
    public class XREWatchLoaderProvider : IXREWatchProvider
    {
        private readonly ILogger<XREWatchLoaderProvider> _logger;
        private readonly IMemoryCache _cache;
        /// <summary>
        /// Guards the cache lookup and the loader's Ping call. _PingAsync takes it again while
        /// PingAsync still holds it, which Monitor allows on the same thread because the factory
        /// runs synchronously here.
        /// </summary>
        private readonly object _lock = new object();

        public XREWatchLoaderProvider(ILogger<XREWatchLoaderProvider> logger, IMemoryCache cache)
        {
            _logger = logger;
            _cache = cache;
        }

        public IXREWatch CreateXREWatch()
        {
            try
            {
                var hr = XREWatchLoader.CreateXREWatch(out var obj);
                // Only a zero result code counts as success; any other code becomes an exception,
                // so the catch below logs it before rethrowing.
                if (hr == 0)
                {
                    return (IXREWatch)obj;
                }
                throw new Exception("cannot create XREWatchManager");
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "cannot create XREWatchManager");
                throw;
            }
        }

        public Task<bool> PingAsync()
        {
            lock (_lock)
            {
                return _cache.GetOrCreateAsync("PingCacheKey", async (entry) =>
                {
                    var result = await _PingAsync();

                    // The entry expires five minutes after it is created. Clearing
                    // AbsoluteExpiration leaves this relative setting in force.
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);
                    entry.AbsoluteExpiration = null;
                    return result;
                });
            }
        }

        private Task<bool> _PingAsync()
        {
            try
            {
                string json = null;
                int HResult;
                lock (_lock)
                {
                    HResult = XREWatchLoader.Ping(ref json);
                    switch (HResult)
                    {
                        // Only these two codes count as a normal answer: 0 gives true and the
                        // second code gives false.
                        case 0: // Valid
                        case -2147221230: // Invalid
                            return Task.FromResult(HResult == 0);
                        default:
                            var ex = new LicenseException(typeof(IXREWatch), null, "License check error.\n" + json);
                            // The loader may leave json null. When it is set, each top-level
                            // property of the JSON object is copied into the exception's Data so
                            // the critical log carries the details.
                            if (json != null)
                            {
                                var details = JObject.Parse(json);
                                foreach (var item in details)
                                {
                                    ex.Data.Add(item.Key, item.Value);
                                }
                            }
                            throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, ex.Message);
                // Any failure here, including a JSON parse error, ends the process after it is
                // logged.
                Environment.FailFast(ex.Message);
                throw ex;
            }
        }
    }
}
