/*
 * Exercises the watch side of the service: which configured folders are watched at start, what
 * happens when the engine reports a new file, and how records of unhandled files and their jobs
 * are stored and found. The first two tests go through the running host and its logs. The third
 * builds the record store directly on the host's services with the dummy watcher objects and
 * checks each add, update, find and remove, including the failing cases.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using XREService.Models;
using XREService.Watch;
using XREWatchLib;

namespace XREService.Tests
{
    public class WatchTests
    {
        /// <summary>
        /// Each watch setting refers to the given preset by id; the output folder is fixed.
        /// </summary>
        private static WatchInfo NewWatchInfo(string name, string folder, bool subFolders, ExportPreset preset)
        {
            return new WatchInfo
            {
                WatchInfoName = name,
                Enabled = true,
                WatchSubFolders = subFolders,
                WatchFolder = new Source { OriginalPath = folder, DisplayPath = folder },
                OutputFolder = new Destination { OriginalPath = "/out", DisplayPath = "/out" },
                ExportInfo = new ExportInfo { ExportPresetId = preset.ExportPresetId },
            };
        }

        private static ExportPreset NewPreset()
        {
            return new ExportPreset { ExportPresetId = Guid.NewGuid(), ExportPresetName = "p", ExportPresetVisibleName = "p", Contents = "c", FileExtentions = new[] { ".mp4" } };
        }

        [Fact]
        public void StartWatchesTheEnabledFoldersThatNoOtherCoversAndStopEndsThem()
        {
            var preset = NewPreset();
            var host = new TestHost(context =>
            {
                context.ExportPresets.Add(preset);
                // "outer" watches /media/in with subfolders, so "inner" below it is covered;
                // "sibling" shares the string prefix /media/in but is a different folder and must
                // still be watched.
                context.WatchInfos.AddRange(NewWatchInfo("outer", "/media/in", true, preset), NewWatchInfo("inner", "/media/in/sub", false, preset), NewWatchInfo("sibling", "/media/input", false, preset));
            });
            // The returned line is the logged text listing the folders, matched below against its
            // "Folder" entries.
            var started = host.WaitForLog("Start watching following folder(s).");
            // Disposed outside a using so the stop message can be awaited afterwards; the log
            // queue outlives the host.
            host.Dispose();

            Assert.Contains("\"Folder\": \"/media/in\"", started);
            Assert.DoesNotContain("/media/in/sub", started);
            Assert.Contains("\"Folder\": \"/media/input\"", started);
            host.WaitForLog("XREWatchService is stopping.");
        }

        [Fact]
        public void AFileAddedToAWatchedFolderIsRefusedByTheLicenceCheck()
        {
            // A real folder holding a file, since this path goes through the file system.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"xre-watch-{Guid.NewGuid():N}")).FullName;
            File.WriteAllText(Path.Combine(folder, "clip.mxf"), "clip");
            var preset = NewPreset();
            try
            {
                using (var host = new TestHost(context =>
                {
                    context.ExportPresets.Add(preset);
                    context.WatchInfos.Add(NewWatchInfo("w", folder, false, preset));
                }))
                {
                    // The registered manager also implements the engine callback interface, so the
                    // test can act as the engine calling in.
                    var callback = (IXREWatchCB)host.Services.GetRequiredService<IXREWatchManager>();
                    var any = Guid.Empty;
                    callback.OnWatchFolderAdded(folder, "clip.mxf", ref any);

                    // The test expects the add to fail and no Job row to be written.
                    host.WaitForLog("Failed add job.");
                    using (var context = host.NewContext())
                    {
                        Assert.Empty(context.Context.Jobs);
                    }
                }
            }
            finally
            {
                // Runs even when an assertion fails, removing the folder and its file.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The engine's records of unhandled files, with the engine objects of the dummy watcher.</summary>
        [Fact]
        public void UnhandledFileRecordsRoundTrip()
        {
            var preset = NewPreset();
            var watchInfo = NewWatchInfo("w", "/watch", false, preset);
            using (var host = new TestHost(context =>
            {
                context.ExportPresets.Add(preset);
                context.WatchInfos.Add(watchInfo);
            }))
            {
                // Used only as a factory for file and job info objects; the store is given its own
                // mock provider.
                var engine = new XREWatchMock(NullLogger<XREWatchMock>.Instance);
                // Built directly rather than resolved, with the host's services, so it works on
                // the seeded database.
                var files = new XREUnhandledFile(host.Services, NullLogger<XREUnhandledFile>.Instance, new XREWatchMockProvider(NullLogger<XREWatchMock>.Instance));
                var file = engine.CreateUnhandledFileInfo();
                file.Name = "a.mxf";
                var watchInfoId = watchInfo.WatchInfoId;
                var jobId = Guid.NewGuid();
                var job = engine.CreateUnhandledFileJobInfo();
                // The accessors take ref arguments, hence the locals copied out first.
                job.set_WatchInfoId(ref watchInfoId);
                job.set_JobId(ref jobId);
                job.JobResult = 1;
                job.JobMessage = "rendering";

                files.AddFileInfo("/watch", file);
                // Adding the same file name to the same folder again must fail; the failure
                // surfaces as an AggregateException.
                Assert.Throws<AggregateException>(() => files.AddFileInfo("/watch", file));
                // Only the size changes; the modified time must come back unchanged after the
                // update.
                file.size = 2000;
                files.UpdateFileInfo("/watch", file);
                var found = files.FindFileInfo("/watch", "a.mxf");
                Assert.Equal((2000UL, file.DateTimeModified.dwLowDateTime, file.DateTimeModified.dwHighDateTime), (found.size, found.DateTimeModified.dwLowDateTime, found.DateTimeModified.dwHighDateTime));

                files.AddJobInfo("/watch", "a.mxf", job);
                job.JobResult = 0;
                job.JobMessage = "done";
                files.UpdateJobInfo("/watch", "a.mxf", job);
                // Job records are looked up by folder, file name and watch setting id.
                var foundJob = files.FindJobInfo("/watch", "a.mxf", ref watchInfoId);
                Assert.Equal((watchInfoId, jobId, 0, "done"), (foundJob.get_WatchInfoId(), foundJob.get_JobId(), foundJob.JobResult, foundJob.JobMessage));

                // A second file's job for the same setting, first added with a failed creation.
                var other = engine.CreateUnhandledFileInfo();
                other.Name = "b.mxf";
                files.AddFileInfo("/watch", other);
                var failed = engine.CreateUnhandledFileJobInfo();
                failed.set_WatchInfoId(ref watchInfoId);
                failed.CreationResult = 1;
                // Stored with a creation failure and no job id, then updated to success with the
                // first job's id.
                files.AddJobInfo("/watch", "b.mxf", failed);
                failed.CreationResult = 0;
                failed.set_JobId(ref jobId);
                files.UpdateJobInfo("/watch", "b.mxf", failed);

                // Removing a.mxf's job for this setting must leave b.mxf's job findable, although
                // it shares the setting and the job id.
                files.RemoveJobInfo("/watch", "a.mxf", ref watchInfoId);
                Assert.Throws<AggregateException>(() => files.FindJobInfo("/watch", "a.mxf", ref watchInfoId));
                Assert.Equal(jobId, files.FindJobInfo("/watch", "b.mxf", ref watchInfoId).get_JobId());
                files.RemoveFileInfo("/watch", "a.mxf");
                Assert.Throws<AggregateException>(() => files.FindFileInfo("/watch", "a.mxf"));
                // Removing a record that is already gone fails the same way a lookup does.
                Assert.Throws<AggregateException>(() => files.RemoveFileInfo("/watch", "a.mxf"));

                // Re-adding a.mxf after its removal works, and RemoveAllFile then clears every
                // stored record from UnhandledFiles.
                files.AddFileInfo("/watch", file);
                files.RemoveAllFile();
                using (var context = host.NewContext())
                {
                    Assert.Empty(context.Context.UnhandledFiles);
                }
            }
        }
    }
}
