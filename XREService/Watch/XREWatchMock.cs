/*
 * Stands in for the native watch object by logging each call and keeping just enough in memory to
 * answer queries. Started watches live in a sorted set of folder/subtree pairs. StartWatch,
 * StopWatch and IsStarted share that set with the FindFirstStarted/FindNextStarted walk. Folder
 * settings are held as the last object passed in. The factory methods return the in-memory
 * settings, folder-info, file-info and job-info classes defined below, filled with fixed sample
 * values where needed.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using XREWatchLib;

namespace XREService.Watch
{
    public class XREWatchMock : IXREWatch
    {
        private readonly ILogger<XREWatchMock> _logger;
        private CXREServiceWatchFolderSettings _pWatchFolderSettings;
        /// <summary>
        /// Orders pairs by folder string, then by flag with false before true. Adding a pair
        /// already present has no effect, and this ordering is what FindFirstStarted and
        /// FindNextStarted walk.
        /// </summary>
        private readonly SortedSet<(string WatchFolder, bool bWatchSubtree)> _startedWatch = new SortedSet<(string WatchFolder, bool bWatchSubtree)>();

        public XREWatchMock(ILogger<XREWatchMock> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The compiler attributes fill in the calling member, source file and line, and the file
        /// name and line are appended to every information message.
        /// </summary>
        private void Log(
            string msg,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = -1)
        {
            var fileName = System.IO.Path.GetFileName(filePath);
            _logger.LogInformation($"{msg}：{memberName}, {fileName}, {lineNumber}");
        }

        /// <summary>
        /// Packs the four rule enums as integers into a value tuple. Json.NET writes value tuple
        /// fields under the names Item1 to Item4, so the log shows an object such as Item1:0,
        /// Item2:1, Item3:2, Item4:0. The argument must be non-null; GetWatchFolderSettings checks
        /// before calling.
        /// </summary>
        internal static string _CXREServiceWatchFolderSettingsToJsonString(CXREServiceWatchFolderSettings _wfs)
        {
            var _Setting = (
                        (int)_wfs.PostConversionRequest,
                        (int)_wfs.SameNameRule,
                        (int)_wfs.NameRule,
                        (int)_wfs.ExistingFileRule
                        );
            return JsonConvert.SerializeObject(_Setting);
        }

        public CXREServiceWatchFolderSettings CreateWatchFolderSettings()
        {
            return new XREServiceWatchFolderSettingsMock();
        }

        public CXREServiceWatchFolderInfo CreateWatchFolderInfo()
        {
            return new XREServiceWatchFolderInfoMock();
        }

        /// <summary>
        /// Does not read the link file. A name with the exact lower-case .lnk extension maps to the
        /// same path without that extension, so C:\clips\a.mp4.lnk resolves to C:\clips\a.mp4. Any
        /// other name, including .LNK, yields an empty path and false.
        /// </summary>
        public bool ResolveShortcut(string lpszLinkFile, out string pbstrPath)
        {
            if (System.IO.Path.GetExtension(lpszLinkFile).Equals(".lnk"))
            {
                Log("ResolveShortcut : " + lpszLinkFile);

                pbstrPath = System.IO.Path.Combine(
                                System.IO.Directory.GetParent(lpszLinkFile).FullName,
                                System.IO.Path.GetFileNameWithoutExtension(lpszLinkFile)
                            );
                return true;
            }
            pbstrPath = "";
            return false;
        }

        public void SetWatchFolderSettings(CXREServiceWatchFolderSettings pWatchFolderSettings)
        {
            Log(_CXREServiceWatchFolderSettingsToJsonString(pWatchFolderSettings));
            // Keeps the reference as given, so later changes to that object show through
            // GetWatchFolderSettings.
            _pWatchFolderSettings = pWatchFolderSettings;
        }

        public CXREServiceWatchFolderSettings GetWatchFolderSettings()
        {
            // Returns null until SetWatchFolderSettings has run.
            Log(_pWatchFolderSettings != null ? _CXREServiceWatchFolderSettingsToJsonString(_pWatchFolderSettings) : "null");
            return _pWatchFolderSettings;
        }

        /// <summary>
        /// Only logs the id; no files are examined or transcoded.
        /// </summary>
        public void StartTranscodeUnhandledFiles(ref Guid optWatchFolderSettingId)
        {
            Log($"optWatchFolderSettingId:{optWatchFolderSettingId}");
            return;
        }

        public void UpdateJobInfo(ref Guid job_id, int job_result, string job_message)
        {
            Log($"job_id:{job_id}, job_result:{job_result}, job_message:{job_message}");
        }

        public void AddJobInfo(string watchedFolder, string file_name, bool DuplicateHierarchy, ref Guid WatchFolderSettingId, int job_creation_result, ref Guid opt_job_id)
        {
            Log($"watchedFolder:{watchedFolder}, file_name:{file_name}, DuplicateHierarchy:{DuplicateHierarchy}, WatchFolderSettingId:{WatchFolderSettingId}, job_creation_result:{job_creation_result}, opt_job_id:{opt_job_id}");
        }

        /// <summary>
        /// The callback is dropped, so this object raises no folder-added notifications.
        /// </summary>
        public void SetWatchFolderAddedHandler(IXREWatchCB pCallback)
        {
            Log("");
        }

        public void StartWatch(string WatchFolder, bool bWatchSubtree)
        {
            Log($"WatchFolder:{WatchFolder}, bWatchSubtree:{bWatchSubtree}");
            // Starting the same folder with the same flag twice leaves a single entry.
            _startedWatch.Add((WatchFolder, bWatchSubtree));
        }

        public void StopWatch(string WatchFolder, bool bWatchSubtree)
        {
            Log($"WatchFolder:{WatchFolder}, bWatchSubtree:{bWatchSubtree}");
            // Removes only the exact pair; the same folder started with the other subtree flag
            // stays.
            _startedWatch.RemoveWhere(x => x.WatchFolder == WatchFolder && x.bWatchSubtree == bWatchSubtree);
        }

        public bool IsStarted(string WatchFolder, bool bWatchSubtree)
        {
            Log($"WatchFolder:{WatchFolder}, bWatchSubtree:{bWatchSubtree}");
            return _startedWatch.Contains((WatchFolder, bWatchSubtree));
        }

        /// <summary>
        /// Begins enumeration at the smallest pair in the set's order. On an empty set the outputs
        /// are an empty string and false, and the method returns false.
        /// </summary>
        public bool FindFirstStarted(out string pWatchFolder, out bool pbWatchSubtree)
        {
            Log("");
            pWatchFolder = "";
            pbWatchSubtree = false;
            if (_startedWatch.Any())
            {
                var x = _startedWatch.First();
                pWatchFolder = x.WatchFolder;
                pbWatchSubtree = x.bWatchSubtree;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the given pair in a sorted snapshot and returns the entry after it. With
        /// entries (A,false), (A,true) and (B,false), asking for (A,true) yields (B,false). Asking
        /// for (B,false), or for a pair that is absent, returns false with empty outputs, which
        /// ends the walk begun by FindFirstStarted.
        /// </summary>
        public bool FindNextStarted(string WatchFolder, bool bWatchSubtree, out string pWatchFolder, out bool pbWatchSubtree)
        {
            Log($"WatchFolder:{WatchFolder}, bWatchSubtree:{bWatchSubtree}");
            pWatchFolder = "";
            pbWatchSubtree = false;

            var list = _startedWatch.ToList();
            var count = list.Count;
            // The bound stops one short of the end because the last entry has no successor.
            for (int i = 0; i < count - 1; i++)
            {
                if ((WatchFolder == list[i].WatchFolder) && (bWatchSubtree == list[i].bWatchSubtree))
                {
                    pWatchFolder = list[i + 1].WatchFolder;
                    pbWatchSubtree = list[i + 1].bWatchSubtree;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a fixed file named Dummy.mp4 of size 1000, stamped with the current UTC time.
        /// </summary>
        public CXREUnhandledFileInfo CreateUnhandledFileInfo()
        {
            var unhandledFileInfo = new XREServiceUnhandledFileInfoMock();
            unhandledFileInfo.Name = "Dummy.mp4";
            unhandledFileInfo.size = 1000;
            var now = DateTime.UtcNow;
            _FILETIME fileTime = default;
            // Splits the 64-bit FILETIME tick count into two 32-bit halves. The cast keeps the low
            // 32 bits, and the shift by 32 gives the high part.
            long hFT2 = now.ToFileTimeUtc();
            fileTime.dwLowDateTime = (uint)hFT2;
            fileTime.dwHighDateTime = (uint)(hFT2 >> 32);
            unhandledFileInfo.DateTimeModified = fileTime;
            return unhandledFileInfo;
        }

        /// <summary>
        /// Fills a job record with a fresh random JobId, a zero result and empty messages.
        /// WatchInfoId and CreationResult stay at their defaults.
        /// </summary>
        public CXREUnhandledFileJobInfo CreateUnhandledFileJobInfo()
        {
            var unhandledFileJobInfo = new XREServiceUnhandledFileJobInfoMock();
            unhandledFileJobInfo.JobId = System.Guid.NewGuid();
            unhandledFileJobInfo.JobResult = 0;
            unhandledFileJobInfo.CreationMessage = "";
            unhandledFileJobInfo.JobResult = 0;
            unhandledFileJobInfo.JobMessage = "";

            return unhandledFileJobInfo;
        }
        public void SetWatchUnhandledFileInfo(IWatchFolderUnhandledFiles UnhandledFileInfo)
        {
            return;
        }
    }

    
    /// <summary>
    /// Plain holder for the values that CreateUnhandledFileInfo assigns.
    /// </summary>
    public class XREServiceUnhandledFileInfoMock : CXREUnhandledFileInfo
    {
        public string Name { get; set; }
        public _FILETIME DateTimeModified { get; set; }
        public ulong size { get; set; }
    }

    /// <summary>
    /// Job record whose two ids are public fields, reached through get_/set_ accessor pairs that
    /// take the id by reference.
    /// </summary>
    public class XREServiceUnhandledFileJobInfoMock : CXREUnhandledFileJobInfo
    {
        public Guid WatchInfoId;
        public Guid JobId;

        public void set_WatchInfoId(ref Guid pWatchFolderSettingId)
        {
            WatchInfoId = pWatchFolderSettingId;
        }

        public Guid get_WatchInfoId()
        {
            return WatchInfoId;
        }

        public void set_JobId(ref Guid pJobId)
        {
            JobId = pJobId;
        }

        public Guid get_JobId()
        {
            return JobId;
        }

        public int CreationResult { get; set; }
        public string CreationMessage { get; set; }
        public int JobResult { get; set; }
        public string JobMessage { get; set; }
    }

    /// <summary>
    /// Keeps folder infos in a dictionary keyed by WatchFolderSettingId, and the rule properties
    /// are plain storage. Members this class does not model throw NotSupportedException.
    /// </summary>
    public class XREServiceWatchFolderSettingsMock : CXREServiceWatchFolderSettings
    {
        public void InsertWatchFolderInfo(uint index, IGtrWatchFolderInfo pWatchFolderInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An id that is not present is ignored, since Dictionary.Remove simply returns false.
        /// </summary>
        public void RemoveWatchFolderInfo(ref Guid watchFolderInfoId)
        {
            _dict.Remove(watchFolderInfoId);
        }

        public void ClearWatchFolderInfo()
        {
            throw new NotSupportedException();
        }

        public void CopyFrom(IGtrWatchFolderSettings pWatchFolderSettings, bool VbCopyWatchFolderSettingId)
        {
            throw new NotSupportedException();
        }

        public void SaveToFile(string strXmlFile, string strExporterPresetFile)
        {
            throw new NotSupportedException();
        }

        public void LoadFromFile(string strXmlFile, string strExporterPresetFile)
        {
            throw new NotSupportedException();
        }

        public bool TryGetWatchInfo(ref Guid id, out CXREServiceWatchFolderInfo ppWatchFolderInfo)
        {
            // On a miss the out value is null and the result is false.
            return _dict.TryGetValue(id, out ppWatchFolderInfo);
        }

        public void AddWatchInfo(CXREServiceWatchFolderInfo pWatchFolderInfo)
        {
            // Dictionary.Add throws ArgumentException when an info with the same
            // WatchFolderSettingId is already present.
            _dict.Add(pWatchFolderInfo.WatchFolderSettingId, pWatchFolderInfo);
        }

        public uint WatchFolderCount => (uint)_dict.Count;

        public IGtrWatchFolderInfo get_WatchFolderInfo(uint x)
        {
            // Indexes the dictionary in its enumeration order, which Dictionary does not promise
            // to match insertion order once entries have been removed. An index at or past
            // WatchFolderCount throws ArgumentOutOfRangeException.
            return _dict.ElementAt((int)x).Value;
        }

        public void set_WatchFolderInfo(uint x, IGtrWatchFolderInfo pVal)
        {
            throw new NotSupportedException();
        }

        public _GtrWatchFolderPostConversionRule PostConversionRequest { get; set; }
        public _GtrWatchFolderNameRule NameRule { get; set; }

        /// <summary>
        /// Reports no property pages, so callers that honour the count never reach
        /// get_PropertyPage.
        /// </summary>
        public uint PropertyPageCount => 0;
        public IPropertyPage get_PropertyPage(uint index)
        {
            throw new NotSupportedException();
        }

        public _GtrWatchFolderSameNameRule SameNameRule { get; set; }
        public _GtrWatchFolderExistingFileRule ExistingFileRule { get; set; }
        private readonly Dictionary<Guid, CXREServiceWatchFolderInfo> _dict = new Dictionary<Guid, CXREServiceWatchFolderInfo>();

        public bool Modified => throw new NotSupportedException();
    }

    /// <summary>
    /// Auto-property storage for one folder's watch settings.
    /// </summary>
    public class XREServiceWatchFolderInfoMock : CXREServiceWatchFolderInfo
    {
        public void CopyFrom(IGtrWatchFolderInfo pWatchFolderInfo, bool VbCopyWatchFolderSettingId)
        {
            throw new NotSupportedException();
        }

        public object Duplicate_ExporterObjectIdentifier()
        {
            throw new NotSupportedException();
        }

        public string WatchFolderPath { get; set; }
        public string OutputFolderPath { get; set; }
        public object ExporterObjectIdentifier { get; set; }
        public bool Enabled { get; set; }
        public Guid WatchFolderSettingId { get; set; }
        public bool EnabledProjectTemplate { get; set; }
        public string ProjectTemplate { get; set; }
        public bool WatchSubFolders { get; set; }
        public bool DuplicateHierarchy { get; set; }
        public bool OnlyGrowing { get; set; }

    }
}
