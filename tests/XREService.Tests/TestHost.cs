/*
 * Builds the real web host over a temporary SQLite file, seeds it before starting, and captures
 * every log line into a queue. It gives tests an HTTP client, scoped database contexts and a
 * polling wait on the logs. The order build, seed, start means background work begins only after
 * the seeded rows are saved. Dispose stops the host and removes the database files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using XREService.Logging;
using XREService.Models;

namespace XREService.Tests
{
    /// <summary>
    /// The service joined as the host program joins it: the real Startup on a new SQLite file,
    /// DbInitializer before the start, the real watch provider with the native stand-in.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps parallel tests off each other's database.
        /// </summary>
        public readonly string DatabasePath = Path.Combine(Path.GetTempPath(), $"xre-test-{Guid.NewGuid():N}.db");
        /// <summary>
        /// Concurrent because background services write while the test thread reads; lines are
        /// never removed, so they stay readable after Dispose.
        /// </summary>
        public readonly ConcurrentQueue<string> Logs = new ConcurrentQueue<string>();
        private readonly IWebHost _host;

        public TestHost(Action<XREServiceContext> seed = null)
        {
            _host = WebHost.CreateDefaultBuilder()
                .UseSetting("ConnectionStrings:XREServiceContext", $"Data Source={DatabasePath}")
                .ConfigureLogging(logging => logging.AddTestLogger(Logs))
                .UseStartup<Startup>()
                .UseTestServer()
                .Build();
            // The host is built but not yet started, so its services can resolve a context while
            // no hosted work runs.
            using (var context = NewContext())
            {
                DbInitializer.Initialize(context.Context);
                // Seeding follows Initialize, so a seed can rely on rows it creates, such as the
                // single Config row; one SaveChanges stores both.
                seed?.Invoke(context.Context);
                context.Context.SaveChanges();
            }
            // Starting only now means hosted services see the seeded data on their first run.
            _host.Start();
            Client = _host.GetTestClient();
        }

        public HttpClient Client { get; }

        public IServiceProvider Services => _host.Services;

        public ScopedContext NewContext()
        {
            return new ScopedContext(_host.Services.CreateScope());
        }

        public async Task<(HttpStatusCode Status, JToken Body)> SendAsync(HttpMethod method, string uri, object body = null, string contentType = "application/json")
        {
            var request = new HttpRequestMessage(method, uri);
            if (body != null)
            {
                // A string body is sent as is; any other object is serialized to JSON with null
                // properties left out.
                request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, contentType);
            }
            var response = await Client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty response body gives a null token rather than a parse error.
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>Waits until a log line holds the text, as the background work writes it.</summary>
        public string WaitForLog(string text)
        {
            // 100 polls of 100 ms give about ten seconds before failing; a line logged before the
            // call matches at once.
            for (int i = 0; i < 100; i++)
            {
                var line = Logs.FirstOrDefault(x => x.Contains(text));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException($"No log line with '{text}'");
        }

        public void Dispose()
        {
            _host.StopAsync().Wait();
            _host.Dispose();
            // Pooled connections keep the file open; clearing them lets the deletes below succeed.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // The empty suffix deletes the database itself, the others SQLite's write-ahead log
            // and shared-memory files; File.Delete does not throw when one is absent.
            foreach (var file in new[] { "", "-wal", "-shm" })
            {
                File.Delete(DatabasePath + file);
            }
        }

        /// <summary>
        /// Ties a context to its DI scope, so disposing this disposes the scope and the scoped
        /// context with it.
        /// </summary>
        public sealed class ScopedContext : IDisposable
        {
            private readonly IServiceScope _scope;

            public ScopedContext(IServiceScope scope)
            {
                _scope = scope;
                Context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
            }

            public XREServiceContext Context { get; }

            public void Dispose()
            {
                _scope.Dispose();
            }
        }
    }
}
