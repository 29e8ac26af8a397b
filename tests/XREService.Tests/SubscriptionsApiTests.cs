/*
 * Tests subscriptions to change records through the HTTP API. Each test subscribes with filters,
 * and MakeChangesAsync then produces three changes: a config update, a job add and a job state
 * update. The change feed of each subscription is then read back. What a subscription receives
 * follows from its filters, and the feed supports paging from a change id and a count.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using XREService.Models;

namespace XREService.Tests
{
    public class SubscriptionsApiTests : IDisposable
    {
        private const string Patch = "application/json-patch+json";
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Each argument becomes one filter of the new subscription; returns the subscriptionId
        /// after checking for 201 Created.
        /// </summary>
        private async Task<string> SubscribeAsync(params object[] filters)
        {
            var (status, subscription) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/subscriptions", new { filters });
            Assert.Equal(HttpStatusCode.Created, status);
            return (string)subscription["subscriptionId"];
        }

        /// <summary>
        /// query is appended as given, so it must start with ?.
        /// </summary>
        private async Task<JToken> ChangesAsync(string id, string query = "")
        {
            var (status, changes) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{id}/changes{query}");
            Assert.Equal(HttpStatusCode.OK, status);
            return changes;
        }

        /// <summary>
        /// In this order: a config update of DaysKeepHistory, a job add, then a job state update to
        /// InProgress.
        /// </summary>
        private async Task MakeChangesAsync()
        {
            await _host.SendAsync(HttpMethod.Patch, "/xre/v1/config", new[] { new { op = "replace", path = "/DaysKeepHistory", value = 3 } }, Patch);
            var (_, job) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs", new { jobName = "j", source = new { originalPath = "/a.mxf", displayPath = "a.mxf" } });
            await _host.SendAsync(HttpMethod.Patch, $"/xre/v1/jobs/{job["jobId"]}", new[] { new { op = "replace", path = "/State", value = "InProgress" } }, Patch);
        }

        [Fact]
        public async Task SubscriptionsAreKeptExtendedPagedAndDeleted()
        {
            var id = await SubscribeAsync(new { resource = ResourceType.Job });
            var (_, created) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{id}");
            var extend = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/subscriptions/{id}/extend");
            var (_, extended) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{id}");
            var (_, list) = await _host.SendAsync(HttpMethod.Get, "/xre/v1/subscriptions");
            await MakeChangesAsync();

            var all = await ChangesAsync(id);
            var firstId = (long)all[0]["changeId"];
            // sinceChangeId leaves out the first change itself, so the feed starts at all[1].
            // startAt=1 skips that, and maxResults=2 keeps all[2] and all[3], which is
            // all.Skip(2).Take(2).
            var since = await ChangesAsync(id, $"?sinceChangeId={firstId}&startAt=1&maxResults=2");
            var (_, count) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{id}/changes/count?sinceChangeId={firstId}");
            var unknown = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{Guid.NewGuid()}/changes");
            var delete = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/subscriptions/{id}");
            var gone = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/subscriptions/{id}");

            // A new subscription expires about five minutes from now; extending pushes the expiry
            // later.
            Assert.InRange((DateTime)created["expiry"], DateTime.UtcNow.AddMinutes(4), DateTime.UtcNow.AddMinutes(5));
            Assert.Equal(HttpStatusCode.NoContent, extend.Status);
            Assert.True((DateTime)extended["expiry"] > (DateTime)created["expiry"]);
            Assert.Equal(id, (string)list.Single()["subscriptionId"]);
            Assert.All(all, x => Assert.Equal((int)ResourceType.Job, (int)x["resource"]));
            Assert.Equal((int)ChangeEvent.Add, (int)all[0]["event"]);
            // value holds the new value as JSON text, hence the quoted string.
            Assert.Contains(all, x => (string)x["keyPath"] == "/state" && (string)x["value"] == "\"InProgress\"");
            Assert.Equal(all.Skip(2).Take(2).Select(x => (long)x["changeId"]), since.Select(x => (long)x["changeId"]));
            // The count uses the same sinceChangeId, so it is one less than the whole feed.
            Assert.Equal(all.Count() - 1, (int)count);
            Assert.Equal(HttpStatusCode.NotFound, unknown.Status);
            Assert.Equal(HttpStatusCode.OK, delete.Status);
            Assert.Equal(HttpStatusCode.NotFound, gone.Status);
        }

        [Fact]
        public async Task AChangeReachesTheSubscriptionsWhoseFiltersMatchIt()
        {
            var any = await SubscribeAsync(new { resource = ResourceType.Any, @event = ChangeEvent.Any });
            var state = await SubscribeAsync(new { resource = ResourceType.Job, keyPathPatterns = new[] { "/state" } });
            // The filters of one subscription combine as either-or. added receives the job add by
            // its event, and the config update by its resource and key pattern, where /days*
            // matches /daysKeepHistory.
            var added = await SubscribeAsync(new { @event = ChangeEvent.Add }, new { resource = ResourceType.Config, keyPathPatterns = new[] { "/days*" } });
            var none = await SubscribeAsync(new { resource = ResourceType.WatchInfo });
            await MakeChangesAsync();

            var anyChanges = await ChangesAsync(any);
            var stateChanges = await ChangesAsync(state);
            var addedChanges = await ChangesAsync(added);

            Assert.Contains(anyChanges, x => (int)x["resource"] == (int)ResourceType.Config);
            Assert.Contains(anyChanges, x => (int)x["resource"] == (int)ResourceType.Job);
            Assert.Equal(new[] { "/state" }, stateChanges.Select(x => (string)x["keyPath"]));
            // The config update comes before the job add, as MakeChangesAsync made them. Key paths
            // appear in camel case, though the patch named /DaysKeepHistory.
            Assert.Equal(new[] { (int)ChangeEvent.Update, (int)ChangeEvent.Add }, addedChanges.Select(x => (int)x["event"]));
            Assert.Equal("/daysKeepHistory", (string)addedChanges[0]["keyPath"]);
            Assert.Empty(await ChangesAsync(none));
        }
    }
}
