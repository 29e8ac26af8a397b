/*
 * Turns files that appear in watched folders into rendering jobs, and keeps the watch component in
 * _xreWatch in step with the database's watch settings. StartAsync must run first. It creates
 * _xreWatch, or an XREWatchMock when the ping fails or creation throws, registers this object as
 * the file-added callback, and pushes the settings and watched folders. Callbacks and entity state
 * changes only queue work on the shared background queue, and each work item opens its own DI
 * scope for a fresh XREServiceContext. A new file is filtered and matched to enabled WatchInfo
 * rows. One Job per match is posted through JobsController and reported back to _xreWatch.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using XREService.Services;
using XREService.Models;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using XREWatchLib;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using XREService.Controllers;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace XREService.Watch
{
    /// <summary>
    /// Implements IXREWatchCB so that StartAsync can hand this object to _xreWatch as the
    /// file-added callback. _xreWatch is assigned only in StartAsync, so every path that uses it,
    /// queued work items included, depends on StartAsync having run.
    /// </summary>
    public class XREWatchManager : IXREWatchManager, IXREWatchCB
    {
        #region for TaskService

        /// <summary>
        /// Root provider. Each work item creates a scope from it, so the scoped XREServiceContext
        /// and the controller's dependencies live only as long as that item.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<XREWatchManager> _logger;
        /// <summary>
        /// Used only in StartAsync, to ping and to create the watch instance.
        /// </summary>
        private readonly IXREWatchProvider _xreWatchProvider;
        /// <summary>
        /// Null until StartAsync assigns either the provider's instance or an XREWatchMock; nothing
        /// reassigns it afterwards.
        /// </summary>
        private IXREWatch _xreWatch;
        public XREWatchManager(IServiceProvider serviceProvider, ILogger<XREWatchManager> logger, IXREWatchProvider xreWatchProvider, IBackgroundTaskQueue queue)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
            _xreWatchProvider = xreWatchProvider;
            Queue = queue;
        }

        /// <summary>
        /// Shared background queue. Every handler below defers its work here, so the thread that
        /// raised the callback or event returns at once.
        /// </summary>
        public IBackgroundTaskQueue Queue { get; }

        /// <summary>When file has been added in watched folder, OnWatchFolderAdded is called.</summary>
        public void OnWatchFolderAdded(string szWatchFolder, string szNewFile, ref Guid optWatchFolderSettingId)
        {
            // A lambda cannot capture a ref parameter, so the id is copied first. Guid.Empty
            // becomes null, which the rest of the pipeline reads as "no particular watch setting".
            // Example: Empty becomes null and every matching setting gets a job, while a real id
            // limits jobs to that setting and also lifts the duplicate guard.
            var opt = optWatchFolderSettingId == Guid.Empty ? default(Guid?) : optWatchFolderSettingId;
            // The cancellation token is not passed on to the work.
            Queue.QueueBackgroundWorkItem(cancelToken => {
                return _OnWatchFolderAddedAsync(szWatchFolder, szNewFile, opt);
            });
        }

        /// <summary>
        /// Runs the filters in order: hidden, shortcut resolution, size, extension. Because of this
        /// order, the size and extension checks see the shortcut target rather than the link. A
        /// filter hit, or an active job already reading the same source, returns without creating
        /// anything. Otherwise one job is made per matching setting.
        /// </summary>
        async Task _OnWatchFolderAddedAsync(string szWatchFolder, string szNewFile, Guid? optWatchFolderSettingId)
        {
            _logger.LogInformation($"OnWatchFolderAdded(WatchFolder:{szWatchFolder}, NewFile:{szNewFile}, optWatchFolderSettingId:{optWatchFolderSettingId})");
            // Checks the path exactly as the callback gave it, before any shortcut is resolved, so
            // a hidden link file is dropped regardless of its target.
            if (_CheckHiddenFile(szWatchFolder, szNewFile)) { 
                return; 
            }

            var src = Path.Combine(szWatchFolder, szNewFile);
            // On a shortcut, src becomes the target's full path, and szNewFile keeps its relative
            // folder but takes the target's file name. LnkAndReferredClipPath then holds
            // "link::target" for the job comment.
            bool bShortcut = _ResolveShortcut(ref src, ref szNewFile, out var LnkAndReferredClipPath);

            // Taken from the resolved path, so a shortcut's target folder, not the link's folder,
            // decides which settings match below. GetDirectoryName returns null for a root path,
            // and the matcher then accepts every enabled setting.
            string strChangedFolder = Path.GetDirectoryName(src);

            if (_CheckFileSize(src)) { 
                return; 
            }
            if (_CheckExtension(szNewFile)) { 
                return; 
            }

            // Created once and reused as the Source of every job built below for this file.
            var source = new Source()
            {
                OriginalPath = src,
                DisplayPath = src,
            };

            // One scope covers the query and every makeJob call, so all jobs for this file share
            // one context and one controller.
            using (var scope = _serviceProvider.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
                var logger = scope.ServiceProvider.GetRequiredService<ILogger<JobsController>>();

                var provider = scope.ServiceProvider.GetRequiredService<IXREWatchProvider>();
                // Built by hand on the scoped context so that job creation goes through the
                // controller's PostJob. The third constructor argument is passed as its default.
                var controller = new JobsController(context, logger, default, provider);

                // A job in any of these states counts as still using its source or destination
                // path; Finished, Error and Cancelled jobs do not.
                var activeJobStateList = new[] {
                    State.Cancelling, State.Waiting, State.Loading, State.InProgress, State.Pause
                };
                // Exact string match on the resolved source path. Jobs in every state are loaded
                // and filtered in memory on the next line.
                var referredJobs = await context.Jobs.Include(x => x.Source).Where(x => x.Source.OriginalPath == src).ToArrayAsync();

                // The guard applies only when no setting id came in. Example: a file with a job in
                // Loading is dropped for a plain callback, but a callback naming a setting id goes
                // on to make jobs.
                if (referredJobs.Where(x => activeJobStateList.Any(y => x.State == y)).Any() && optWatchFolderSettingId == null)
                {
                    var dic = new Dictionary<string, object>()
                    {
                        { "Detected that XRETranscoder is about to throw duplicated jobs from same watch folder seting. This job will be discarded.", new  { src, szWatchFolder } },
                    };
                    string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                    _logger.LogWarning(log);
                    return;
                }

                // Returns its task, and each call is awaited, so the rules for one file run one
                // after another on the scoped DbContext while the scope is still alive.
                Func<WatchInfo, string, string, Task> makeJob = async (info, strWatchFolder, strNewFile) =>
                {
                    var bDelimiterSlash = info.OutputFolder.DisplayPath.Count(ch => ch == '/') > info.OutputFolder.DisplayPath.Count(ch => ch == '\\');
                    Func<bool, string, string, string> fnMakeUrl =  (bDelimiter_slash, Url1, Url2) =>
                    {
                        string sRet;
                        if(bDelimiter_slash)
                        {
                            if (Url1.EndsWith("/"))
                                sRet = Url1 + Url2;
                            else
                                sRet = Url1 + "/" + Url2;
                        }
                        else
                        {
                            sRet = System.IO.Path.Combine(Url1, Url2);
                        }

                        return sRet;
                    };
                    Func<bool, string, string> fnGetPath =  (bDelimiter_slash, Url) =>
                    {
                        string sRet;

                        if(bDelimiter_slash)
                        {
                            sRet = Url.Substring(0, Url.LastIndexOf("/"));
                        }
                        else
                        {
                            sRet = System.IO.Path.GetDirectoryName(Url);
                        }

                        return sRet;
                    };

                    // With DuplicateHierarchy, the relative subfolder part of strNewFile is kept
                    // under the output folder; without it, only the file name is used. Example:
                    // strNewFile "sub\clip.mxf" with output "D:\out" gives "D:\out\sub\clip.mxf",
                    // or "D:\out\clip.mxf" without the flag.
                    var tmp_OriginalPath = fnMakeUrl(bDelimiterSlash, info.OutputFolder.OriginalPath, info.DuplicateHierarchy ? strNewFile : System.IO.Path.GetFileName(strNewFile));
                    var tmp_DisplayPath = fnMakeUrl(bDelimiterSlash, info.OutputFolder.DisplayPath, info.DuplicateHierarchy ? strNewFile : System.IO.Path.GetFileName(strNewFile));

                    // No template id means no template lookup; FindAsync searches by primary key.
                    var projectTemplate = info.ExportInfo.ProjectTemplateId != null ? (await context.ProjectTemplates.FindAsync(info.ExportInfo.ProjectTemplateId)) : null;
                    string strProjectTemplatePath = projectTemplate?.ProjectTemplatePath;
                    // A missing preset ends only this setting's job. The lambda returns before
                    // AddJobInfo, and the loop goes on to the next matching setting.
                    var exportPreset = await context.ExportPresets.FindAsync(info.ExportInfo.ExportPresetId);
                    if (exportPreset == null)
                    {
                        var dic = new Dictionary<string, object>()
                        {
                            { "Not found ExportPreset.", new { info.ExportInfo.ExportPresetId } },
                        };
                        string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                        _logger.LogWarning(log);
                        return;
                    }
                    string tmp_Extension;
                    // When the preset's StaticCapability carries the
                    // CtsPlugInStaticExporterCapsNecessaryOpenSetup bit and the target is URL
                    // style, the extension is null. Path.ChangeExtension then strips the extension
                    // instead of replacing it. Otherwise the preset's first listed extension is
                    // used, and an empty list also yields null and strips it. Example: "clip.mxf"
                    // with ".mov" listed first becomes "clip.mov".
                    if (Convert.ToBoolean(exportPreset.StaticCapability & (int)CtsPlugInStaticCaps.CtsPlugInStaticExporterCapsNecessaryOpenSetup) && bDelimiterSlash)
                    {
                        tmp_Extension = null;
                        {
                            var dic = new Dictionary<string, object>()
                            {
                                { "Do not set extension.", new { exportPreset.StaticCapability, bDelimiterSlash } },
                            };
                            string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                            _logger.LogInformation(log);
                        }
                    }
                    else
                    {
                        tmp_Extension = exportPreset.FileExtentions.FirstOrDefault();
                    }
                    tmp_OriginalPath = Path.ChangeExtension(tmp_OriginalPath, tmp_Extension);

                    // NameRule only rewrites the base name. SourceFileName, or any value the
                    // switch does not list, keeps the source name.
                    var setting = context.WatchSetting.Find(1);
                    switch (setting.NameRule)
                    {
                        case NameRule.DateTime:
                        case NameRule.SourceFileNameAndDateTime:
                            {
                                // Local time at job creation. Example: under
                                // SourceFileNameAndDateTime, "D:\out\clip.mov" becomes
                                // "D:\out\clip_" plus the yyyyMMdd_HHmmss stamp plus ".mov". Under
                                // DateTime it becomes just the stamp plus ".mov" in the same
                                // folder.
                                var date = DateTime.Now;
                                var szTime = date.ToString("yyyyMMdd_HHmmss");

                                string szTemp = "";
                                if (setting.NameRule == NameRule.SourceFileNameAndDateTime)
                                {
                                    szTemp += Path.GetFileNameWithoutExtension(tmp_OriginalPath);
                                    szTemp += "_";
                                }
                                szTemp += szTime;

                                var dst_OriginalPath = fnMakeUrl(bDelimiterSlash, fnGetPath(bDelimiterSlash, tmp_OriginalPath), szTemp + Path.GetExtension(tmp_OriginalPath));

                                tmp_OriginalPath = dst_OriginalPath;
                            }
                            break;
                    }

                    string tmp_ShortName = tmp_OriginalPath;

                    // Searches for a free destination name. A name counts as taken when an active
                    // job already writes to it or, for non-URL paths, when the file exists.
                    // Overwrite leaves the candidate as is, so the same name is retested until the
                    // loop ends and is then used. If every attempt collides under
                    // AddIncrementedNumber, the last candidate, "_999", is used without a further
                    // check.
                    for (int i = 1; i < 1000; i++) // RetryCount 999
                    {
                        var shortName = tmp_ShortName;
                        var destinationJobs = await context.Jobs.Include(x => x.Destinations).Where(x => x.Destinations.Any(y => y.OriginalPath == shortName)).ToArrayAsync();
                        bool bExists = destinationJobs.Where(x => activeJobStateList.Any(y => x.State == y)).Any();
                        if (!bExists)
                        {
                            // File.Exists is checked only for non-URL paths; URL-style targets
                            // rely on the job table alone.
                            bExists = !bDelimiterSlash && System.IO.File.Exists(tmp_ShortName);
                        }

                        if (bExists)
                        {
                            var sameNameRule = setting.SameNameRule;
                            switch (sameNameRule)
                            {
                                case SameNameRule.Overwrite:
                                    logger.LogDebug("kOverwrite");
                                    break;
                                case SameNameRule.AddIncrementedNumber:
                                    {
                                    var src_OriginalPath = tmp_OriginalPath;
                                    var newFileName = Path.GetFileNameWithoutExtension(tmp_OriginalPath);
                                    var ext = Path.GetExtension(tmp_OriginalPath);

                                    // The suffix is always built from the unnumbered
                                    // tmp_OriginalPath, not from the last candidate, so suffixes
                                    // never stack. Example: "clip.mov" is tried first. On a clash
                                    // at i = 1 the next try is "clip_001.mov", then "clip_002.mov"
                                    // at i = 2.
                                    var dst_OriginalPath = fnMakeUrl(bDelimiterSlash, fnGetPath(bDelimiterSlash, src_OriginalPath), newFileName + $"_{i:d3}" + ext);

                                    tmp_ShortName = dst_OriginalPath;

                                    logger.LogDebug("kAddIncrementedNumber, try newFileName=%s\n", tmp_ShortName);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The display path keeps its own folder but takes the final file name, so both
                    // paths agree on extension, date stamp and any numeric suffix. Example:
                    // display "\\srv\out\clip.mxf" with final "D:\out\clip_001.mov" gives
                    // "\\srv\out\clip_001.mov".
                    tmp_OriginalPath = tmp_ShortName;
                    tmp_DisplayPath = fnMakeUrl(bDelimiterSlash, fnGetPath(bDelimiterSlash, tmp_DisplayPath), Path.GetFileName(tmp_OriginalPath));

                    // Credentials are copied into a new Credential rather than shared with the
                    // output folder. UpdateJob later looks for the WatchInfoId stored in
                    // Attributes to decide whether to report the finished job back to _xreWatch.
                    Job job = new Job
                    {
                        JobName = szNewFile + "_" + DateTime.Now.ToString("s"),
                        Source = source,
                        Destinations = new List<Destination>{
                            new Destination {
                                OriginalPath = tmp_OriginalPath, // Source.OriginalPath -> Destination.OriginalPath
                                DisplayPath = tmp_DisplayPath, // Source.DisplayPath -> Destination.DisplayPath
                                Credential=(info.OutputFolder.Credential==null)?null:new Credential()
                                {
                                    UserName=info.OutputFolder.Credential.UserName,
                                    Password=info.OutputFolder.Credential.Password,
                                }
                            }
                        },
                        ExportInfo = info.ExportInfo,
                        Attributes = JObject.FromObject(new { WatchInfoId = info.WatchInfoId })
                    };
                    // job.ExportInfo is the row already loaded and tracked with the watch setting.
                    // Marking it Unchanged makes saving the job reference that row instead of
                    // inserting it again.
                    context.Entry(job.ExportInfo).State = EntityState.Unchanged;
                    job.SendBy = $"WatchInfo: \"{info.WatchInfoName}\"";
                    // Without a shortcut, the comment is the full source path.
                    job.Comment = bShortcut ? LnkAndReferredClipPath : src; // [comment] shortcut link + referred clip path

                    // Both values reach AddJobInfo either way. On success they are the new job id
                    // with hr 0; on failure, Guid.Empty with the exception's HResult.
                    Guid job_JobId = Guid.Empty;
                    int hr = 0;
                    try
                    {
                        ActionResult<Job> postJob = await controller.PostJob(job);

                        // Expects the controller's result to be a CreatedAtActionResult wrapping
                        // the saved Job. Any other shape of result throws here or on the next line
                        // and lands in the catch below.
                        var postedJob = ((CreatedAtActionResult)postJob.Result).Value as Job;
                        job_JobId = postedJob.JobId;

                        var dic = new Dictionary<string, object>()
                        {
                            { "Queuing rendering job for added file to watched folder was succeeded.", new { NewFile=szNewFile, WatchFolder=strWatchFolder, WatchInfoName=info.WatchInfoName, WatchInfoId=info.WatchInfoId, postedJob.JobId } },
                        };
                        string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                        _logger.LogInformation(log);
                    }
                    catch (Exception ex)
                    {
                        hr = ex.HResult;
                        var dic = new Dictionary<string, object>()
                        {
                            { "Failed add job.", new { src, strWatchFolder } },
                        };
                        string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                        _logger.LogError(ex, log);
                    }
                    try
                    {
                        var watchInfoId = info.WatchInfoId;
                        var jobId = job_JobId;
                        // Reports with the callback's own folder and its possibly
                        // shortcut-rewritten file name, not the per-setting strWatchFolder and
                        // strNewFile. The ids are copied because ref arguments need variables. A
                        // failure here is only logged.
                        _xreWatch.AddJobInfo(szWatchFolder, szNewFile, false, ref watchInfoId, hr, ref jobId);
                    }
                    catch (Exception ex)
                    {
                        var dic = new Dictionary<string, object>()
                        {
                            { "Failed _xreWatch.AddJobInfo().", new { NewFile=szNewFile, WatchFolder=strWatchFolder, WatchInfoName=info.WatchInfoName, WatchInfoId=info.WatchInfoId, job_JobId } },
                        };
                        string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                        _logger.LogError(ex, log);
                    }
                    job_JobId = Guid.Empty;
                };
                
                // Loads every enabled setting with its export info, both folders and their
                // credentials. Loading with tracking is what the Unchanged marking in makeJob
                // relies on.
                WatchInfo[] watchInfos = context.WatchInfos.Include(x => x.ExportInfo).Include(x => x.WatchFolder).ThenInclude(x => x.Credential).Include(x => x.OutputFolder).ThenInclude(x => x.Credential).Where(x => x.Enabled).ToArray();
                // A non-recursive setting needs the changed folder to equal its watch folder,
                // ignoring case. A recursive one needs its separator-terminated watch folder as a
                // case-insensitive prefix. Example: recursive "D:\in" matches "D:\in\sub" but not
                // "D:\in2", since "D:\in2\" does not start with "D:\in\".
                var hit = watchInfos.Where(x =>
                {
                    if (strChangedFolder == null) return true;
                    if (!x.WatchSubFolders)
                    {
                        return String.Compare(strChangedFolder, x.WatchFolder.OriginalPath, true) == 0;
                    }
                    else
                    {
                        var strChangedFolder2 = PathAddBackslash(strChangedFolder);
                        var strWatchFolderOriginalPath = PathAddBackslash(x.WatchFolder.OriginalPath);
                        return String.Compare(strChangedFolder2, 0, strWatchFolderOriginalPath, 0, strWatchFolderOriginalPath.Length, true) == 0;
                    }
                });
                // An incoming setting id restricts jobs to that setting. Without one, every
                // matching setting yields its own job for the same file.
                foreach (var watchInfo in hit)
                {
                    if (optWatchFolderSettingId != null)
                    {
                        if (optWatchFolderSettingId != watchInfo.WatchInfoId)
                            continue;
                    }
                    // When the file lies under this setting's watch folder, the part after the
                    // folder becomes the relative name that DuplicateHierarchy keeps. Example:
                    // "D:\in\sub\a.mxf" under "D:\in\" gives "sub\a.mxf". Otherwise the callback's
                    // folder and name are used as given.
                    var src2 = Path.Combine(szWatchFolder, szNewFile);
                    var watchFolderPath = PathAddBackslash(watchInfo.WatchFolder.OriginalPath);
                    if (String.Compare(src2, 0, watchFolderPath, 0, watchFolderPath.Length, true) == 0)
                    {
                        await makeJob(watchInfo, watchInfo.WatchFolder.OriginalPath, src2.Substring(watchFolderPath.Length));
                    }
                    else
                    {
                        await makeJob(watchInfo, szWatchFolder, szNewFile);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true to mean "skip", like the other _Check methods; only the Hidden attribute is
        /// tested.
        /// </summary>
        private bool _CheckHiddenFile(string strWatchFolder, string strNewFile)
        {
            var src = Path.Combine(strWatchFolder, strNewFile);
            var attr = File.GetAttributes(src);
            if ((attr & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                var dic = new Dictionary<string, object>()
                {
                    { "XRE Service does not send rendering job because type of file is hidden.", new { src, strWatchFolder } },
                };
                string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                _logger.LogInformation(log);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The target path returned by _xreWatch is made absolute with Path.GetFullPath, and
        /// strNewFile keeps its relative folder with the target's file name. Example: "sub\x.lnk"
        /// pointing at a file "clip.mxf" gives strNewFile "sub\clip.mxf". Any exception is logged
        /// and reported as "not a shortcut".
        /// </summary>
        private bool _ResolveShortcut(ref string src, ref string strNewFile, out string LnkAndReferredClipPath)
        {
            LnkAndReferredClipPath = src; // Shortcut("*.lnk") and referred clip
            try
            {
                var path = Path.GetDirectoryName(strNewFile);
                bool bShortcut = _xreWatch.ResolveShortcut(src, out var strLinkName);
                if (bShortcut)
                {
                    // NOTE: src was relative path
                    src = Path.GetFullPath(strLinkName);
                    strNewFile = Path.Combine(path, Path.GetFileName(src));

                    LnkAndReferredClipPath = LnkAndReferredClipPath + "::" + src;
                }
                return bShortcut;
            }
            catch (Exception ex)
            {
                string log = $"_ResolveShortcut({src}, {strNewFile})";
                _logger.LogError(ex, log);
            }
            return false;
        }
        /// <summary>
        /// Returns true, meaning skip, both for an empty file and for any error reading the size,
        /// such as a file that no longer exists.
        /// </summary>
        private bool _CheckFileSize(string src)
        {
            try
            {
                var fileInfo = new FileInfo(src);
                if (fileInfo.Length == 0)
                {
                    var dic = new Dictionary<string, object>()
                    {
                        { "Added file to watched folder was 0 bytes file.", new { src } },
                    };
                    string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                    _logger.LogInformation(log);
                    return true;
                }
            }
            catch (Exception ex)
            {
                string log = $"_CheckFileSize({src})";
                _logger.LogError(ex, log);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The extension comparison is exact and case-sensitive, so only ".ewc2" in lower case is
        /// skipped. A file without an extension yields "" and passes.
        /// </summary>
        private bool _CheckExtension(string strNewFile)
        {
            var skip = new List<string>(){ ".ewc2" };

            try
            {
                var ext = Path.GetExtension(strNewFile);
                if (skip.Exists(x => x == ext))
                {
                    var dic = new Dictionary<string, object>()
                    {
                        { "Added file to watched folder was unsupported file for the XRE Service.", new { strNewFile } },
                    };
                    string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                    _logger.LogInformation(log);
                    return true;
                }
            }
            catch (Exception ex)
            {
                string log = $"_CheckExtension({strNewFile})";
                _logger.LogError(ex, log);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Normalizes to exactly one trailing platform separator, so "D:\in", "D:\in\" and
        /// "D:\in\\" all give "D:\in\". This makes prefix comparisons stop at folder boundaries.
        /// </summary>
        public static string PathAddBackslash(string path)
        {
            return path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        }

        #endregion

        #region for StartupTaskProvider

        /// <summary>
        /// Order matters. _xreWatch must exist before handlers are registered and work is queued,
        /// and settings are pushed before UpdateWatchInfo starts watching folders. The
        /// LicenseException is created only for the log and is never thrown; the mock takes over
        /// instead.
        /// </summary>
        public async Task StartAsync()
        {
            if (await _xreWatchProvider.PingAsync())
            {
                try
                {
                    _xreWatch = _xreWatchProvider.CreateXREWatch();
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "Use dummy XREWatch" + "\n" + ex.Message);
                    _xreWatch = new XREWatchMock(new Microsoft.Extensions.Logging.Abstractions.NullLogger<XREWatchMock>());
                }
            }
            else
            {
                var ex = new LicenseException(typeof(IXREWatch), null, "LicenseException: cannot create IXREWatch");
                _logger.LogCritical(ex, "Use dummy XREWatch" + "\n" + ex.Message);
                _xreWatch = new XREWatchMock(new Microsoft.Extensions.Logging.Abstractions.NullLogger<XREWatchMock>());
            }

            // From here on, _xreWatch can call OnWatchFolderAdded on this object.
            _xreWatch.SetWatchFolderAddedHandler(this);

            var xreUnhandleFile = _serviceProvider.GetRequiredService<IWatchFolderUnhandledFiles>();
            // XREWatchが生成した通知
            _xreWatch.SetWatchUnhandledFileInfo(xreUnhandleFile);

            // Queued rather than awaited, so StartAsync does not wait for this pass to finish.
            Queue.QueueBackgroundWorkItem(StartTranscodeUnhandledFilesAsync);

            // Awaited in turn, so the global rules and per-folder infos are set before
            // UpdateWatchInfo starts any watch.
            await UpdateWatchSetting();
            await UpdateWatchInfo();
        }

        /// <summary>
        /// Walks the component's started list with FindFirstStarted and FindNextStarted, stopping
        /// each entry; each stopped entry is the cursor for the next lookup. It then waits a fixed
        /// 500 ms before returning.
        /// </summary>
        public async Task StopAsync()
        {
            var bFound = _xreWatch.FindFirstStarted(out string szWatchFolder, out bool bIncludeSubfolder);
            while (bFound)
            {
                // The copies keep the cursor separate from the out variables that FindNextStarted
                // overwrites.
                var szWatchFolder2 = szWatchFolder;
                var bIncludeSubfolder2 = bIncludeSubfolder;

                // Stop watching
                _xreWatch.StopWatch(szWatchFolder2, bIncludeSubfolder2);

                bFound = _xreWatch.FindNextStarted(szWatchFolder2, bIncludeSubfolder2, out szWatchFolder, out bIncludeSubfolder);
            }

            await Task.Delay(500);
        }

        #endregion
        #region for Startup

        /// <summary>
        /// Matches the signature of EF Core's ChangeTracker.StateChanged. All three handlers see
        /// every event and do not exclude each other. One WatchInfo change therefore queues work
        /// from both the settings side and the watched-folder side.
        /// </summary>
        public void StateChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            JobStateChangedHandler(sender, e);

            WatchSettingChangedHandler(sender, e);

            WatchInfoChangedHandler(sender, e);
        }

        /// <summary>
        /// Reacts when a tracked entry with a State property moves to Unchanged. Only the Finished,
        /// Error and Cancelled values queue a report, and the cast assumes that entry is a Job.
        /// </summary>
        private void JobStateChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            if (e.NewState == EntityState.Unchanged)
            {
                var prop = e.Entry.Properties.FirstOrDefault(x => x.Metadata.Name == nameof(Job.State));
                if (prop != null)
                {
                    // The entity itself is captured, so UpdateJob reads its values when the work
                    // item runs, not when the event fired.
                    Job job = (Job)prop.EntityEntry.Entity;

                    State x = (State)prop.CurrentValue;
                    switch (x)
                    {
                        case State.Finished:
                        case State.Error:
                        case State.Cancelled:
                            Queue.QueueBackgroundWorkItem(cancelToken =>
                            {
                                return UpdateJob(job);
                            });
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Only jobs carrying the WatchInfoId attribute that makeJob sets are reported; other jobs
        /// are ignored. A null RenderedHresult becomes 0 and a null RenderedResult becomes "". A
        /// failing report is logged at Debug level and swallowed, and the method itself runs
        /// synchronously.
        /// </summary>
        private Task UpdateJob(Job job)
        {
            if (job.Attributes.TryGetValue(nameof(WatchInfo) + "Id", out var val))
            {
                try
                {
                    var jobId = job.JobId;
                    _xreWatch.UpdateJobInfo(ref jobId, job.RenderedHresult ?? default, job.RenderedResult ?? "");
                }
                catch (Exception ex)
                {
                    var szLog = $"UpdateJobInfo({job.JobId}, {job.RenderedHresult ?? default}, {job.RenderedResult ?? ""})";
                    _logger.LogDebug(ex, szLog);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A WatchSetting change rebuilds all settings. A change to WatchInfo, Source, Destination
        /// or ExportInfo queues an update for the one affected setting, and a WatchInfo becoming
        /// Detached queues its removal. The event args are captured and read when the item runs.
        /// </summary>
        private void WatchSettingChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            if (e.NewState == EntityState.Unchanged)
            {
                if (e.Entry.Metadata.Name == typeof(Models.WatchSetting).FullName)
                {
                    Queue.QueueBackgroundWorkItem(cancelToken =>
                    {
                        return UpdateWatchSetting();
                    });
                    return;
                }
                if (e.Entry.Metadata.Name == typeof(Models.WatchInfo).FullName
                 || e.Entry.Metadata.Name == typeof(Models.Source).FullName
                 || e.Entry.Metadata.Name == typeof(Models.Destination).FullName
                 || e.Entry.Metadata.Name == typeof(Models.ExportInfo).FullName
                )
                {
                    Queue.QueueBackgroundWorkItem(cancelToken =>
                    {
                        return UpdateWatchInfoSetting(e);
                    });
                    return;
                }
            }
            else if (e.NewState == EntityState.Detached)
            {
                if (e.Entry.Metadata.Name == typeof(Models.WatchInfo).FullName)
                {
                    Queue.QueueBackgroundWorkItem(cancelToken =>
                    {
                        return UpdateWatchInfoSetting(e);
                    });
                }
            }
        }

        /// <summary>
        /// For an updated row, finds the setting it belongs to and either updates that setting's
        /// folder info in _xreWatch or adds a new one. It then writes the settings back and may
        /// queue a pass over unhandled files for that setting. For a detached WatchInfo, it removes
        /// the folder info by id. All changes are logged in one entry.
        /// </summary>
        async Task UpdateWatchInfoSetting(EntityStateChangedEventArgs e)
        {
            using (_logger.BeginScope(nameof(UpdateWatchInfoSetting)))
            {
            using (var scope = _serviceProvider.CreateScope())
            {
                var dic = new Dictionary<string, object>();
                if (e.NewState == EntityState.Unchanged)
                {
                    var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();
                    var watchInfos = await context.WatchInfos.Include(x => x.ExportInfo).Include(x => x.WatchFolder).Include(x => x.OutputFolder).ToListAsync();

                    // Disabled rows are loaded too, but IsReferencedWatchInfoSetting only returns
                    // enabled ones for Source, Destination and ExportInfo. A WatchInfo row yields
                    // its own id whether enabled or not.
                    Guid? watchInfoId = IsReferencedWatchInfoSetting(e.Entry.Metadata.Name, watchInfos, e.Entry.CurrentValues);
                    if (watchInfoId != null)
                    {
                        CXREServiceWatchFolderInfo existingInfo = default;
                        WatchInfo watchInfo = context.WatchInfos.FirstOrDefault(x => x.WatchInfoId == watchInfoId.Value);
                        if (watchInfo != null)
                        {
                            // bStart ends false only for an existing setting that is now disabled.
                            // A newly added info, or a null settings object, still starts the
                            // unhandled-file pass.
                            var bStart = true;
                            var currentSettings = _xreWatch.GetWatchFolderSettings();
                            if (currentSettings != null)
                            {
                                var settings = currentSettings;
                                var id = watchInfoId.Value;
                                if (settings.TryGetWatchInfo(ref id, out existingInfo))
                                {
                                    if (!watchInfo.Enabled)
                                    {
                                        bStart = false;
                                    }
                                    // The existing info is changed in place, and the whole
                                    // settings object is then handed back through
                                    // SetWatchFolderSettings.
                                    existingInfo.DuplicateHierarchy = watchInfo.DuplicateHierarchy;
                                    existingInfo.Enabled = watchInfo.Enabled;
                                    existingInfo.ExporterObjectIdentifier = watchInfo.ExportInfo;
                                    existingInfo.WatchFolderPath = watchInfo.WatchFolder.OriginalPath;
                                    existingInfo.OutputFolderPath = watchInfo.OutputFolder.OriginalPath;
                                    existingInfo.WatchSubFolders = watchInfo.WatchSubFolders;
                                    existingInfo.OnlyGrowing = watchInfo.OnlyGrowing;
                                    dic["Updated following watching folder setting."] = existingInfo;
                                }
                                else
                                {
                                    var info = _xreWatch.CreateWatchFolderInfo();

                                    info.WatchFolderSettingId = watchInfo.WatchInfoId;
                                    info.DuplicateHierarchy = watchInfo.DuplicateHierarchy;
                                    info.Enabled = watchInfo.Enabled;
                                    info.ExporterObjectIdentifier = watchInfo.ExportInfo;
                                    info.WatchFolderPath = watchInfo.WatchFolder.OriginalPath;
                                    info.OutputFolderPath = watchInfo.OutputFolder.OriginalPath;
                                    info.WatchSubFolders = watchInfo.WatchSubFolders;
                                    info.OnlyGrowing = watchInfo.OnlyGrowing;
                                    settings.AddWatchInfo(info);
                                    dic["Added following watching folder setting."] = info;
                                }
                                _xreWatch.SetWatchFolderSettings(settings);
                            }
                            if (bStart)
                            {
                                // Queued, then moved to a thread-pool thread, with its own copy of
                                // the id for the ref argument.
                                Queue.QueueBackgroundWorkItem(cancelToken => {
                                    return Task.Run(() => {
                                        var unhandledWatchInfoId = watchInfoId.Value;
                                        _xreWatch.StartTranscodeUnhandledFiles(ref unhandledWatchInfoId);
                                    });
                                });
                            }
                        }
                    }
                }
                else if (e.NewState == EntityState.Detached && e.Entry.Metadata.Name == typeof(Models.WatchInfo).FullName)
                {
                    // The id and name come from the detached entry's current values. settings and
                    // currentSettings are the same object, so the removal is what gets written
                    // back.
                    var currentSettings = _xreWatch.GetWatchFolderSettings();
                    if (currentSettings != null)
                    {
                        var settings = currentSettings;
                        var id = e.Entry.CurrentValues.GetValue<Guid>("WatchInfoId");
                        settings.RemoveWatchFolderInfo(ref id);
                        _xreWatch.SetWatchFolderSettings(currentSettings);
                        dic["Deleted following watching folder setting."] = e.Entry.CurrentValues.GetValue<string>("WatchInfoName");
                    }
                }
                // Logs only when something was updated, added or removed.
                if (dic.Any())
                {
                    string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                    _logger.LogInformation(log);
                }
            }
            }
        }

        /// <summary>
        /// Builds a fresh settings object from nothing and maps the single WatchSetting row's rules
        /// to the component's enums. It then adds a folder info for every WatchInfo and replaces
        /// the component's settings in one call. SingleAsync throws unless exactly one row exists.
        /// A rule value not listed in a switch leaves that field as CreateWatchFolderSettings set
        /// it.
        /// </summary>
        async Task UpdateWatchSetting()
        {
            using (_logger.BeginScope(nameof(UpdateWatchSetting)))
            {
            using (var scope = _serviceProvider.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();

                // XRETranscoder上書保存ルール変更
                var setting = await context.WatchSetting.SingleAsync();
                var settings = _xreWatch.CreateWatchFolderSettings();

                switch (setting.PostConversionRule)
                {
                    case PostConversionRule.DeleteSourceFile:
                        settings.PostConversionRequest = _GtrWatchFolderPostConversionRule.kDeleteSource;
                        break;
                    case PostConversionRule.MoveSourceFile:
                        settings.PostConversionRequest = _GtrWatchFolderPostConversionRule.kMoveToMilestone;
                        break;
                    case PostConversionRule.None:
                        settings.PostConversionRequest = _GtrWatchFolderPostConversionRule.kNothing;
                        break;
                }

                switch (setting.SameNameRule)
                {
                    case SameNameRule.Overwrite:
                        settings.SameNameRule = _GtrWatchFolderSameNameRule.kOverwrite;
                        break;
                    case SameNameRule.AddIncrementedNumber:
                        settings.SameNameRule = _GtrWatchFolderSameNameRule.kAddIncrementedNumber;
                        break;
                }
                switch (setting.NameRule)
                {
                    case NameRule.DateTime:
                        settings.NameRule = _GtrWatchFolderNameRule.kDateTime_ContinuousNumber;
                        break;
                    case NameRule.SourceFileName:
                        settings.NameRule = _GtrWatchFolderNameRule.kOriginalFileName;
                        break;
                    case NameRule.SourceFileNameAndDateTime:
                        settings.NameRule = _GtrWatchFolderNameRule.kFileNameAndDateTime_ContinuousNumber;
                        break;
                }
                switch (setting.ExistingFileRule)
                {
                    case ExistingFileRule.ConvertUntreatedAndFailedFile:
                        settings.ExistingFileRule = _GtrWatchFolderExistingFileRule.kConvertUntreatedAndFailedFiles;
                        break;
                    case ExistingFileRule.ConvertUntreatedFile:
                        settings.ExistingFileRule = _GtrWatchFolderExistingFileRule.kConvertUntreatedFiles;
                        break;
                    case ExistingFileRule.DoNothing:
                        settings.ExistingFileRule = _GtrWatchFolderExistingFileRule.kDoNothing;
                        break;
                }

                {
                    // All rows are included, disabled ones too, each carrying its own Enabled
                    // flag.
                    var watchInfos = context.WatchInfos.Include(x => x.ExportInfo).Include(x => x.WatchFolder).Include(x => x.OutputFolder).ToList();

                    foreach (var info in watchInfos)
                    {
                        var folderInfo = _xreWatch.CreateWatchFolderInfo();

                        folderInfo.WatchFolderSettingId = info.WatchInfoId;
                        folderInfo.DuplicateHierarchy = info.DuplicateHierarchy;
                        folderInfo.Enabled = info.Enabled;
                        folderInfo.ExporterObjectIdentifier = info.ExportInfo;
                        folderInfo.WatchFolderPath = info.WatchFolder.OriginalPath;
                        folderInfo.OutputFolderPath = info.OutputFolder.OriginalPath;
                        folderInfo.WatchSubFolders = info.WatchSubFolders;
                        folderInfo.OnlyGrowing = info.OnlyGrowing;
                        settings.AddWatchInfo(folderInfo);
                    }

                    _xreWatch.SetWatchFolderSettings(settings);
                }
            }
            }
        }
        #endregion

        #region for XREWatchInfoService
        /// <summary>
        /// The watched-folder side of the same events. Updates to related rows go through
        /// PreUpdateWatchInfo, which recomputes the folder set only if the row maps to a setting; a
        /// detached WatchInfo triggers a recompute at once.
        /// </summary>
        private void WatchInfoChangedHandler(object sender, EntityStateChangedEventArgs e)
        {
            if (e.NewState == EntityState.Unchanged)
            {
                if (e.Entry.Metadata.Name == typeof(WatchInfo).FullName
                 || e.Entry.Metadata.Name == typeof(Source).FullName
                 || e.Entry.Metadata.Name == typeof(Destination).FullName
                 || e.Entry.Metadata.Name == typeof(ExportInfo).FullName
                )
                {
                    Queue.QueueBackgroundWorkItem(cancelToken =>
                    {
                        return PreUpdateWatchInfo(e);
                    });
                }
            }
            else if (e.NewState == EntityState.Detached)
            {
                if (e.Entry.Metadata.Name == typeof(WatchInfo).FullName)
                {
                    Queue.QueueBackgroundWorkItem(cancelToken =>
                    {
                        return UpdateWatchInfo();
                    });
                }
            }
        }

        /// <summary>
        /// Maps a changed row to a WatchInfo id. A WatchInfo row gives its own id. Source and
        /// Destination rows are matched by LocationId against the watch folder and output folder,
        /// and an ExportInfo row by its id. Only the first enabled match is returned; null means no
        /// setting matched or the model is unknown.
        /// </summary>
        Guid? IsReferencedWatchInfoSetting(string modelName, List<WatchInfo> watchInfos, PropertyValues props)
        {
            Guid? id = null;
            if (modelName == typeof(WatchInfo).FullName)
            {
                id = props.GetValue<Guid>(nameof(WatchInfo) + "Id");
            }
            else if (modelName == typeof(Source).FullName)
            {
                var locationId = props.GetValue<long>(nameof(Location.LocationId));
                id = watchInfos.FirstOrDefault(x => x.WatchFolder.LocationId == locationId && x.Enabled)?.WatchInfoId;
            }
            else if (modelName == typeof(Destination).FullName)
            {
                var locationId = props.GetValue<long>(nameof(Location.LocationId));
                id = watchInfos.FirstOrDefault(x => x.OutputFolder.LocationId == locationId && x.Enabled)?.WatchInfoId;
            }
            else if (modelName == typeof(ExportInfo).FullName)
            {
                var exportInfoId = props.GetValue<Guid>(nameof(ExportInfo.ExportInfoId));
                id = watchInfos.FirstOrDefault(x => x.ExportInfo.ExportInfoId == exportInfoId && x.Enabled)?.WatchInfoId;
            }
            return id;
        }

        /// <summary>
        /// Looks up only enabled settings, then queues the full recompute rather than running it
        /// here, so the recompute always happens in its own work item and scope.
        /// </summary>
        private async Task PreUpdateWatchInfo(EntityStateChangedEventArgs e)
        {
            using (_logger.BeginScope(nameof(PreUpdateWatchInfo)))
            {
                using (var scope = _serviceProvider.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();

                    var watchInfos = await context.WatchInfos.Include(x => x.ExportInfo).Include(x => x.WatchFolder).Include(x => x.OutputFolder).Where(x => x.Enabled).ToListAsync();

                    var id = IsReferencedWatchInfoSetting(e.Entry.Metadata.Name, watchInfos, e.Entry.CurrentValues);
                    if (id != null)
                    {
                        Queue.QueueBackgroundWorkItem(cancelToken =>
                        {
                            return UpdateWatchInfo();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the folders _xreWatch watches with the enabled settings. It reduces them to a
        /// minimal set of (path, recursive) pairs and walks the started list to mark what already
        /// runs. It then stops what is no longer wanted, starts what is missing, and logs both
        /// lists.
        /// </summary>
        async Task UpdateWatchInfo()
        {
            using (_logger.BeginScope(nameof(UpdateWatchInfo)))
            {
                using (var scope = _serviceProvider.CreateScope())
                {
                    var context = scope.ServiceProvider.GetRequiredService<XREServiceContext>();

                    // True when lhs is already covered by rhs. A recursive rhs covers its folder
                    // and any folder under it, compared on separator-terminated paths so "/a"
                    // does not cover "/ab". A non-recursive rhs covers only a non-recursive lhs
                    // on the same path, ignoring case.
                    Func<WatchInfo, WatchInfo, bool> isGroup = (lhs, rhs) =>
                    {
                        return rhs.WatchSubFolders
                        ? (String.Compare(PathAddBackslash(lhs.WatchFolder.OriginalPath), 0, PathAddBackslash(rhs.WatchFolder.OriginalPath), 0, PathAddBackslash(rhs.WatchFolder.OriginalPath).Length, true) == 0)
                        : !lhs.WatchSubFolders
                        ? (String.Compare(lhs.WatchFolder.OriginalPath, rhs.WatchFolder.OriginalPath, true) == 0)
                        : false;
                    };

                    var watchInfos = await context.WatchInfos.Include(x => x.ExportInfo).Include(x => x.WatchFolder).Where(x => x.Enabled).ToListAsync();

                    // つまり、必要なのは、サブフォルダを含むのか、含まないのか、という情報
                    {
                        int i = 0;
                        // Drops entry i when any other entry covers it. i is not advanced after a
                        // removal, because the next entry has moved into slot i. Example:
                        // recursive "D:\in" and non-recursive "D:\in\sub" leave only "D:\in". Two
                        // identical entries lose the first and keep the second, which no longer
                        // has a partner.
                        while (i < watchInfos.Count)
                        {
                            var bRemove = false;
                            for (int j = 0; j < watchInfos.Count; j++)
                            {
                                if (i == j)
                                {
                                    continue;
                                }
                                bRemove = isGroup(watchInfos[i], watchInfos[j]);
                                if (bRemove)
                                {
                                    break;
                                }
                            }
                            if (bRemove)
                            {
                                watchInfos.RemoveAt(i);
                            }
                            else
                            {
                                ++i;
                            }
                        }
                    }

                    // After pruning, no two entries share both path and flag, so Add cannot throw.
                    // Keys compare paths case-sensitively, unlike isGroup.
                    var isStarted = new Dictionary<(string, bool), bool>();
                    foreach (var watchInfo in watchInfos)
                    {
                        isStarted.Add((watchInfo.WatchFolder.OriginalPath, watchInfo.WatchSubFolders), false);
                    }

                    var stopped = new List<(string, bool)>();
                    var remove = new List<(string, bool)>();

                    {
                        bool bFound = _xreWatch.FindFirstStarted(out var szWatchFolder, out var bIncludeSubfolder);
                        while (bFound)
                        {
                            var szWatchFolder2 = szWatchFolder;
                            var bIncludeSubfolder2 = bIncludeSubfolder;

                            if (isStarted.TryGetValue((szWatchFolder2, bIncludeSubfolder2), out _))
                            {
                                isStarted[(szWatchFolder2, bIncludeSubfolder2)] = true;
                            }
                            else
                            {
                                remove.Add((szWatchFolder2, bIncludeSubfolder2));
                            }

                            bFound = _xreWatch.FindNextStarted(szWatchFolder2, bIncludeSubfolder2, out szWatchFolder, out bIncludeSubfolder);
                        }

                        // Unwanted entries are only collected during the walk and stopped after
                        // it. A failed stop is logged and left out of the stopped list.
                        foreach (var pair in remove)
                        {
                            try
                            {
                                // Stop watching
                                _xreWatch.StopWatch(pair.Item1, pair.Item2);
                            }
                            catch(Exception ex)
                            {
                                var str = $"Failed: StopWatch({pair.Item1}, {pair.Item2})";
                                _logger.LogError(ex, str);
                                continue;
                            }
                            stopped.Add(pair);
                        }
                    }

                    // Starts only pairs not already running. A failed start is logged and skipped;
                    // it stays marked as not started, so the next recompute tries it again.
                    var start = new List<(string, bool)>();
                    {
                        foreach (var watchInfo in watchInfos)
                        {
                            if (isStarted[(watchInfo.WatchFolder.OriginalPath, watchInfo.WatchSubFolders)] == false)
                            {
                                try
                                {
                                    _xreWatch.StartWatch(watchInfo.WatchFolder.OriginalPath, watchInfo.WatchSubFolders);
                                }
                                catch (Exception ex)
                                {
                                    var str = $"Failed: StartWatch({watchInfo.WatchFolder.OriginalPath}, {watchInfo.WatchSubFolders})";
                                    _logger.LogError(ex, str);
                                    continue;
                                }
                                isStarted[(watchInfo.WatchFolder.OriginalPath, watchInfo.WatchSubFolders)] = true;
                                start.Add((watchInfo.WatchFolder.OriginalPath, watchInfo.WatchSubFolders));
                            }
                        }
                    }

                    var dic = new Dictionary<string, object>();
                    // These Selects are lazy; they run when the dictionary is serialized just
                    // below.
                    if (stopped.Any())
                        dic["Stop watching following folder(s)."] = stopped.Select(x => { return new { Folder = x.Item1, Subfolder = x.Item2 }; });
                    if (start.Any())
                        dic["Start watching following folder(s)."] = start.Select(x => { return new { Folder = x.Item1, Subfolder = x.Item2 }; });

                    if (dic.Any())
                    {
                        string log = JsonConvert.SerializeObject(dic, Formatting.Indented);
                        _logger.LogInformation(log);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the component's unhandled-file pass on a thread-pool thread with Guid.Empty as the
        /// id; the cancellation token is not used.
        /// </summary>
        async Task StartTranscodeUnhandledFilesAsync(CancellationToken cancelToken)
        {
            await Task.Run(() =>
            {
                var watchInfoId = Guid.Empty;
                _xreWatch.StartTranscodeUnhandledFiles(ref watchInfoId);
            });
        }
        #endregion
    }
}
