/*
 * Drives the configuration API end to end through TestHost. Each test sends HTTP requests with
 * JSON or JSON Patch bodies and checks the status and body of each answer. It then opens a
 * database context from the host to check the rows and change records the requests left. The
 * watch-info test also waits for log lines to confirm that API changes reach the watch side.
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
    /// <summary>
    /// xUnit makes a new instance for each Fact and disposes it afterwards, so every test gets its
    /// own TestHost.
    /// </summary>
    public class ConfigApiTests : IDisposable
    {
        /// <summary>
        /// Content type that marks a body as a JSON Patch document.
        /// </summary>
        private const string Patch = "application/json-patch+json";
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Creates a preset, asserts 201 Created and returns the id from the answer; both
        /// extensions are read back in ExportPresetsAnswerEachVerb.
        /// </summary>
        private async Task<string> PostPresetAsync(string name)
        {
            var (status, body) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/exportpresets",
                new { exportPresetName = name, exportPresetVisibleName = name, contents = "c", fileExtentions = new[] { ".mxf", ".mp4" } });
            Assert.Equal(HttpStatusCode.Created, status);
            return (string)body["exportPresetId"];
        }

        [Fact]
        public async Task ConfigIsReadReplacedAndPatched()
        {
            // PUT replaces the whole config; the assertion below expects postConversionRule 2 to
            // read back as PostConversionRule.None.
            var put = await _host.SendAsync(HttpMethod.Put, "/xre/v1/config", new { projectFolderPath = "/projects", daysKeepHistory = 7, watchSetting = new { nameRule = 0, sameNameRule = 0, postConversionRule = 2, existingFileRule = 1 } });
            // The patch path uses the PascalCase property name, and the string "9" reads back as
            // the integer 9.
            var patch = await _host.SendAsync(HttpMethod.Patch, "/xre/v1/config", new[] { new { op = "replace", path = "/DaysKeepHistory", value = "9" } }, Patch);
            // A path naming no property answers 400, and the earlier value 9 survives it.
            var invalid = await _host.SendAsync(HttpMethod.Patch, "/xre/v1/config", new[] { new { op = "replace", path = "/NoSuchField", value = "9" } }, Patch);
            var (_, config) = await _host.SendAsync(HttpMethod.Get, "/xre/v1/config");

            Assert.Equal(HttpStatusCode.NoContent, put.Status);
            Assert.Equal(HttpStatusCode.NoContent, patch.Status);
            Assert.Equal(HttpStatusCode.BadRequest, invalid.Status);
            Assert.Equal("/projects", (string)config["projectFolderPath"]);
            Assert.Equal(9, (int)config["daysKeepHistory"]);
            Assert.Equal((int)PostConversionRule.None, (int)config["watchSetting"]["postConversionRule"]);
            using (var context = _host.NewContext())
            {
                // Change keys are camelCase pointers even though the patch used PascalCase, and
                // the nested watchSetting from the PUT is recorded per field.
                var keys = context.Context.Changes.Where(x => x.Resource == ResourceType.Config).Select(x => x.KeyPath).ToList();
                Assert.Contains("/watchSetting/nameRule", keys);
                Assert.Contains("/daysKeepHistory", keys);
            }
        }

        [Fact]
        public async Task ExportPresetsAnswerEachVerb()
        {
            var id = await PostPresetAsync("preset");
            var (getStatus, preset) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/config/exportpresets/{id}");
            preset["contents"] = "changed";
            // The object from GET is sent back whole with only contents changed.
            var put = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/config/exportpresets/{id}", preset);
            var patch = await _host.SendAsync(HttpMethod.Patch, $"/xre/v1/config/exportpresets/{id}", new[] { new { op = "replace", path = "/ExportPresetVisibleName", value = "Visible" } }, Patch);
            var (_, list) = await _host.SendAsync(HttpMethod.Get, "/xre/v1/config/exportpresets");
            var delete = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/exportpresets/{id}");
            var gone = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/config/exportpresets/{id}");

            Assert.Equal(HttpStatusCode.OK, getStatus);
            Assert.Equal(new[] { ".mxf", ".mp4" }, preset["fileExtentions"].ToObject<string[]>());
            // Neither mask was in the POST body, yet both come back with these exact values.
            Assert.Equal(0x07FFFC7F, (int)preset["staticCapabilityMask"]);
            Assert.Equal(0x403, (int)preset["dynamicCapabilityMask"]);
            Assert.Equal(HttpStatusCode.NoContent, put.Status);
            Assert.Equal(HttpStatusCode.NoContent, patch.Status);
            // Single throws unless exactly one preset exists, so PUT and PATCH both changed the
            // same record.
            Assert.Equal("changed", (string)list.Single()["contents"]);
            Assert.Equal("Visible", (string)list.Single()["exportPresetVisibleName"]);
            // DELETE answers 200 OK rather than 204, and a later GET of the id answers 404.
            Assert.Equal(HttpStatusCode.OK, delete.Status);
            Assert.Equal(HttpStatusCode.NotFound, gone.Status);
        }

        [Fact]
        public async Task ExportPresetErrorsAnswer404400And409()
        {
            var id = await PostPresetAsync("preset");
            // A second preset with the same name answers 409 even with a different visible name.
            var duplicate = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/exportpresets", new { exportPresetName = "preset", exportPresetVisibleName = "v", contents = "c" });
            // The body's id differs from the one in the route, which answers 400.
            var mismatch = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/config/exportpresets/{Guid.NewGuid()}", new { exportPresetId = id, exportPresetName = "preset", exportPresetVisibleName = "v", contents = "c" });
            var unknown = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/exportpresets/{Guid.NewGuid()}");

            Assert.Equal(HttpStatusCode.Conflict, duplicate.Status);
            Assert.Equal(HttpStatusCode.BadRequest, mismatch.Status);
            Assert.Equal(HttpStatusCode.NotFound, unknown.Status);
        }

        [Fact]
        public async Task ProjectTemplatesAnswerEachVerbAndTakeTheirExportInfosAlong()
        {
            var presetId = await PostPresetAsync("preset");
            var (status, template) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/projecttemplates", new { projectTemplateName = "t", projectTemplatePath = "/t.prj" });
            var id = (string)template["projectTemplateId"];
            // The template name alone conflicts; the different path does not help.
            var duplicate = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/projecttemplates", new { projectTemplateName = "t", projectTemplatePath = "/u.prj" });
            var patch = await _host.SendAsync(HttpMethod.Patch, $"/xre/v1/config/projecttemplates/{id}", new[] { new { op = "replace", path = "/ProjectTemplatePath", value = "/v.prj" } }, Patch);
            var (_, got) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/config/projecttemplates/{id}");
            // The export info links the watch info to both the preset and the template.
            var (_, watch) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/watchinfos", new
            {
                watchInfoName = "w",
                exportInfo = new { exportPresetId = presetId, projectTemplateId = id },
            });
            // A template still used by an export info cannot be deleted and answers 400, not 409.
            var inUse = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/projecttemplates/{id}");
            await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/watchinfos/{watch["watchInfoId"]}");
            var delete = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/projecttemplates/{id}");

            Assert.Equal(HttpStatusCode.Created, status);
            Assert.Equal(HttpStatusCode.Conflict, duplicate.Status);
            Assert.Equal(HttpStatusCode.NoContent, patch.Status);
            Assert.Equal("/v.prj", (string)got["projectTemplatePath"]);
            Assert.Equal(HttpStatusCode.BadRequest, inUse.Status);
            Assert.Equal(HttpStatusCode.OK, delete.Status);
            using (var context = _host.NewContext())
            {
                // After the watch info and the template are gone, no export info row is left.
                Assert.Empty(context.Context.ExportInfos);
            }
        }

        [Fact]
        public async Task WatchInfosAnswerEachVerbAndReachTheWatchManager()
        {
            var presetId = await PostPresetAsync("preset");
            // The watch folder's credential gives only a user name; the output folder has none
            // until the PUT below.
            var (status, created) = await _host.SendAsync(HttpMethod.Post, "/xre/v1/config/watchinfos", new
            {
                watchInfoName = "w",
                enabled = true,
                watchFolder = new { originalPath = "/in", displayPath = "/in", credential = new { userName = "u" } },
                outputFolder = new { originalPath = "/out", displayPath = "/out" },
                exportInfo = new { exportPresetId = presetId },
            });
            var id = (string)created["watchInfoId"];
            // The watch side is checked only through these log lines, waited for before going on.
            _host.WaitForLog("Added following watching folder setting.");
            _host.WaitForLog("Start watching following folder(s).");

            // The created object is changed and PUT back whole: subfolders on, an output
            // credential with password, and a start timecode.
            created["watchSubFolders"] = true;
            created["outputFolder"]["credential"] = new JObject { ["userName"] = "o", ["password"] = "p" };
            created["exportInfo"]["startTimeCode"] = "01:00:00:00";
            var put = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/config/watchinfos/{id}", created);
            // The same body under a random id answers 400 because the ids differ.
            var mismatch = await _host.SendAsync(HttpMethod.Put, $"/xre/v1/config/watchinfos/{Guid.NewGuid()}", created);
            var patch = await _host.SendAsync(HttpMethod.Patch, $"/xre/v1/config/watchinfos/{id}", new[] { new { op = "replace", path = "/WatchInfoName", value = "renamed" } }, Patch);
            var (_, got) = await _host.SendAsync(HttpMethod.Get, $"/xre/v1/config/watchinfos/{id}");
            // Waited for only after both the PUT and the PATCH have been sent.
            _host.WaitForLog("Updated following watching folder setting.");
            var delete = await _host.SendAsync(HttpMethod.Delete, $"/xre/v1/config/watchinfos/{id}");
            _host.WaitForLog("Deleted following watching folder setting.");
            _host.WaitForLog("Stop watching following folder(s).");
            var (_, list) = await _host.SendAsync(HttpMethod.Get, "/xre/v1/config/watchinfos");

            Assert.Equal(HttpStatusCode.Created, status);
            Assert.Equal(HttpStatusCode.NoContent, put.Status);
            Assert.Equal(HttpStatusCode.BadRequest, mismatch.Status);
            Assert.Equal(HttpStatusCode.NoContent, patch.Status);
            // GET shows the PATCH's name together with every field set by the PUT.
            Assert.Equal("renamed", (string)got["watchInfoName"]);
            Assert.True((bool)got["watchSubFolders"]);
            Assert.Equal("u", (string)got["watchFolder"]["credential"]["userName"]);
            Assert.Equal("o", (string)got["outputFolder"]["credential"]["userName"]);
            Assert.Equal("01:00:00:00", (string)got["exportInfo"]["startTimeCode"]);
            Assert.Equal(HttpStatusCode.OK, delete.Status);
            Assert.Empty(list);
            using (var context = _host.NewContext())
            {
                // Other updates may exist; each Single checks that exactly one record matches its
                // predicate, and the one update with key /watchInfoName comes from the PATCH.
                var changes = context.Context.Changes.Where(x => x.Resource == ResourceType.WatchInfo).ToList();
                Assert.Single(changes, x => x.Event == ChangeEvent.Add);
                Assert.Single(changes, x => x.Event == ChangeEvent.Update && x.KeyPath == "/watchInfoName");
                Assert.Single(changes, x => x.Event == ChangeEvent.Remove);
            }
        }
    }
}
