/*
 * Drives the job HTTP API end to end through a TestHost. Each test gets a new host, because xUnit
 * makes a new instance per test, and Dispose releases it. Tests post jobs with PostJobAsync and
 * move them between states with SetStateAsync's JSON Patch requests. They then call the endpoint
 * under test and check both the responses and the rows read back through NewContext.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;
using XREService.Models;
using XREService.Services;

namespace XREService.Tests
{
    public class JobsApiTests : IDisposable
    {
        /// <summary>
        /// Content type under which SendAsync sends the JSON Patch bodies of PATCH requests.
        /// </summary>
        private const string Patch = "application/json-patch+json";
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Posts a job with one destination beside the source (the path plus .mp4), checks for 201
        /// Created and returns the new jobId as a string.
        /// </summary>
        private async Task<string> PostJobAsync(string name, string path = "/media/in/clip.mxf", int? priority = null)
        {
            var (status, job) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs", new { jobName = name, priority, source = new { originalPath = path, displayPath = path }, destinations = new[] { new { originalPath = path + ".mp4", displayPath = path + ".mp4" } } });
            Assert.Equal(HttpStatusCode.Created, status);
            return (string)job["jobId"];
        }

        /// <summary>
        /// Progress defaults to 0 over 1. With Finished, 1 over 1 keeps the job Finished, while 1
        /// over 2 ends it as Error with a Failure log, as the transitions test shows.
        /// </summary>
        private Task<(HttpStatusCode Status, JToken Body)> SetStateAsync(string id, State state, int numerator = 0, int denominator = 1)
        {
            return _host.SendAsync(HttpMethod.Patch, $"/xre/v1/jobs/{id}", new object[]
            {
                new { op = "replace", path = "/Progress/Numerator", value = numerator },
                new { op = "replace", path = "/Progress/Denominator", value = denominator },
                new { op = "replace", path = "/State", value = state.ToString() },
            }, Patch);
        }

        [Fact]
        public async Task PostTakesDefaultsAndTheLicenceCheckRefusesAJobWithExportInfo()
        {
            // The first post omits priority and state. The second carries exportInfo, which the
            // licence check refuses with 405 before anything is stored, so only one job is in the
            // database afterwards.
            var (status, job) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs", new { jobName = "j", source = new { originalPath = "/a.mxf", displayPath = "a.mxf" } });
            var refused = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs", new { jobName = "k", source = new { originalPath = "/b.mxf", displayPath = "b.mxf" }, exportInfo = new { exportPresetId = Guid.NewGuid() } });

            Assert.Equal(HttpStatusCode.Created, status);
            Assert.Equal(500, (int)job["priority"]);
            Assert.Equal((int)State.Waiting, (int)job["state"]);
            Assert.NotNull((DateTime?)job["creationTimeUtc"]);
            Assert.Equal((HttpStatusCode)405, refused.Status);
            using (var context = _host.NewContext())
            {
                Assert.Single(context.Context.Jobs);
            }
        }

        [Fact]
        public async Task GetFiltersSortsPagesAndCounts()
        {
            var a = await PostJobAsync("a", "/media/in/a.mxf");
            await PostJobAsync("b", "/media/other/b.mxf");
            await PostJobAsync("c", "/media/in/c.mxf");
            // Matches a and c by their folder and b by name. Sorted by name descending, that is c,
            // b, a; startAt=1 skips c and maxResults=1 keeps b.
            const string filter = "Source/OriginalPath startswith '/media/in/' or JobName eq b";

            var (_, page) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/jobs?filter={Uri.EscapeDataString(filter)}&orderBy=JobName%20desc&startAt=1&maxResults=1");
            // With no orderBy, the first result is a, the first job posted.
            var (_, oldest) = await _host.SendAsync(HttpMethod.Get, "/xre/v1/jobs?maxResults=1");
            // a is excluded by name, and /media/other/b.mxf does not contain in, so only c is
            // counted.
            var (_, count) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/jobs/count?filter={Uri.EscapeDataString("JobName ne a and Source/OriginalPath contains in")}");
            var (status, one) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/jobs/{a}");
            var unknown = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/jobs/{Guid.NewGuid()}");
            // highest is not a Priority name, so the parse failure comes back as 400 Bad Request.
            var bad = await _host.SendAsync(HttpMethod.Get, "/xre/v1/jobs?filter=Priority%20gt%20highest");

            Assert.Equal("b", (string)page.Single()["jobName"]);
            Assert.Equal("a", (string)oldest.Single()["jobName"]);
            Assert.Equal(1, (int)count);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("/media/in/a.mxf", (string)one["source"]["originalPath"]);
            Assert.Equal(HttpStatusCode.NotFound, unknown.Status);
            Assert.Equal(HttpStatusCode.BadRequest, bad.Status);
        }

        [Fact]
        public async Task PutAndPatchDriveTheStateTransitions()
        {
            var id = await PostJobAsync("j");
            // PUT takes the whole job as GET returned it, with only the comment changed.
            var (_, job) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/jobs/{id}");
            job["comment"] = "note";
            var put = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/jobs/{id}", job);
            // The same body under a different id in the route is refused with 400.
            var mismatch = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/jobs/{Guid.NewGuid()}", job);
            var started = await SetStateAsync(id, State.InProgress);
            var finished = await SetStateAsync(id, State.Finished, 1, 1);
            // A second job finishes with only half its progress and ends in Error.
            var incomplete = await PostJobAsync("incomplete");
            await SetStateAsync(incomplete, State.InProgress);
            await SetStateAsync(incomplete, State.Finished, 1, 2);

            Assert.Equal(HttpStatusCode.NoContent, put.Status);
            Assert.Equal(HttpStatusCode.BadRequest, mismatch.Status);
            Assert.Equal(HttpStatusCode.NoContent, started.Status);
            Assert.Equal(HttpStatusCode.NoContent, finished.Status);
            using (var context = _host.NewContext())
            {
                var done = context.Context.Jobs.Include(x => x.Logs).Single(x => x.JobId == Guid.Parse(id));
                Assert.Equal(State.Finished, done.State);
                Assert.Equal("note", done.Comment);
                Assert.NotNull(done.EndTimeUtc);
                // Going InProgress logs Start rendering, and a complete Finished logs Success, in
                // that order by LogId.
                Assert.Equal(new[] { "Start rendering", "Success" }, done.Logs.OrderBy(x => x.LogId).Select(x => x.Content));
                var failed = context.Context.Jobs.Include(x => x.Logs).Single(x => x.JobId == Guid.Parse(incomplete));
                Assert.Equal(State.Error, failed.State);
                Assert.Equal("Failure", failed.Logs.OrderBy(x => x.LogId).Last().Content);
            }
        }

        [Fact]
        public async Task RequestHandsOutWaitingJobsByPriorityThenAge()
        {
            // low is Low, first and second take the default, and high is High; posting order makes
            // first older than second.
            var low = await PostJobAsync("low", priority: (int)Priority.Low);
            var first = await PostJobAsync("first");
            var second = await PostJobAsync("second");
            var high = await PostJobAsync("high", priority: (int)Priority.High);

            // maxCount=3 hands out the three highest: high by priority, then first before second
            // by age. The body is the engine name as a JSON string.
            var (status, taken) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs/request?maxCount=3", "\"engine1\"");
            var (_, last) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs/request", "\"engine2\"");
            // Only low was left for engine2, so this further request finds no waiting job and
            // answers 204 No Content.
            var none = await _host.SendAsync(HttpMethod.Post, "/xre/v1/jobs/request", "\"engine2\"");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { high, first, second }, taken.Select(x => (string)x["jobId"]));
            // Each job handed out is set to Loading and marked with the engine that asked for it.
            Assert.All(taken, x => Assert.Equal(((int)State.Loading, "engine1"), ((int)x["state"], (string)x["processBy"])));
            Assert.Equal(low, (string)last.Single()["jobId"]);
            Assert.Equal(HttpStatusCode.NoContent, none.Status);
        }

        [Fact]
        public async Task CancelAndNotify()
        {
            var waiting = await PostJobAsync("waiting");
            var running = await PostJobAsync("running");
            await SetStateAsync(running, State.InProgress);
            var finished = await PostJobAsync("finished");
            await SetStateAsync(finished, State.InProgress);
            await SetStateAsync(finished, State.Finished, 1, 1);

            // A waiting job is cancelled at once, and a running one only moves to Cancelling. A
            // finished one is refused with 400, and an unknown id gives 404.
            var cancelWaiting = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/jobs/{waiting}/cancel");
            var cancelRunning = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/jobs/{running}/cancel");
            var cancelFinished = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/jobs/{finished}/cancel");
            var cancelUnknown = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/jobs/{Guid.NewGuid()}/cancel");
            // Notify answers with the job, whose lastUpdateTimeUtc matches the stored value.
            var (notifyStatus, notified) = await _host.SendAsync(HttpMethod.Post, $"/xre/v1/jobs/{running}/notify");

            Assert.Equal(HttpStatusCode.OK, cancelWaiting.Status);
            Assert.Equal(HttpStatusCode.OK, cancelRunning.Status);
            Assert.Equal(HttpStatusCode.BadRequest, cancelFinished.Status);
            Assert.Equal(HttpStatusCode.NotFound, cancelUnknown.Status);
            Assert.Equal(HttpStatusCode.OK, notifyStatus);
            using (var context = _host.NewContext())
            {
                Assert.Equal(State.Cancelled, context.Context.Jobs.Single(x => x.JobId == Guid.Parse(waiting)).State);
                var job = context.Context.Jobs.Single(x => x.JobId == Guid.Parse(running));
                Assert.Equal(State.Cancelling, job.State);
                Assert.Equal(job.LastUpdateTimeUtc, (DateTime)notified["lastUpdateTimeUtc"]);
            }
        }

        [Fact]
        public async Task DeleteRemovesTheJobAndItsFolderUnderTheProjectFolder()
        {
            // A unique folder under the temp directory becomes the project folder, holding
            // project1/project.prj as one job's source.
            var projects = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"xre-projects-{Guid.NewGuid():N}")).FullName;
            var folder = Directory.CreateDirectory(Path.Combine(projects, "project1")).FullName;
            var file = Path.Combine(folder, "project.prj");
            File.WriteAllText(file, "p");
            try
            {
                // Setting ProjectFolderPath to that folder is what lets deleting the job remove
                // project1.
                await _host.SendAsync(HttpMethod.Patch, "/xre/v1/config", new[] { new { op = "replace", path = "/ProjectFolderPath", value = projects } }, Patch);
                var inside = await PostJobAsync("inside", file);
                var outside = await PostJobAsync("outside", "/media/in/clip.mxf");
                await SetStateAsync(inside, State.InProgress);

                var deleted = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/jobs/{inside}");
                // This job's source lies outside the project folder; its delete still answers 200.
                var kept = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/jobs/{outside}");
                var unknown = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/jobs/{inside}");

                Assert.Equal(HttpStatusCode.OK, deleted.Status);
                Assert.Equal(HttpStatusCode.OK, kept.Status);
                Assert.Equal(HttpStatusCode.NotFound, unknown.Status);
                // Only the folder that held the source goes; the project folder itself remains.
                Assert.False(Directory.Exists(folder));
                Assert.True(Directory.Exists(projects));
                using (var context = _host.NewContext())
                {
                    Assert.Empty(context.Context.Jobs);
                    Assert.Empty(context.Context.Logs);
                    Assert.Empty(context.Context.Locations.OfType<Destination>());
                }
            }
            finally
            {
                Directory.Delete(projects, true);
            }
        }

        [Fact]
        public void OnlyAFileBelowTheProjectFolderCountsAsInsideIt()
        {
            // Case is ignored: /Projects contains /projects/a/b.prj. The folder itself, an empty
            // folder path and a path in another tree all count as outside.
            Assert.True(FileDeleter.CheckChildFolder("/Projects", "/projects/a/b.prj"));
            Assert.False(FileDeleter.CheckChildFolder("/projects", "/projects"));
            Assert.False(FileDeleter.CheckChildFolder("", "/projects/a/b.prj"));
            Assert.False(FileDeleter.CheckChildFolder("/projects", "/media/a/b.prj"));
        }
    }
}
