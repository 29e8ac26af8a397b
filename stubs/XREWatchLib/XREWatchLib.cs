// Stand-in for the native watch engine's COM type library (XREWatchLib). The engine cannot be had
// here; these are the interfaces, enums and struct that the service and its mocks use, with only
// the members they call. The service's own XREWatchMock implements them.
using System;

namespace XREWatchLib
{
    public struct _FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    public enum _GtrWatchFolderPostConversionRule
    {
        kMoveToMilestone,
        kDeleteSource,
        kNothing
    }

    public enum _GtrWatchFolderSameNameRule
    {
        kOverwrite,
        kAddIncrementedNumber
    }

    public enum _GtrWatchFolderNameRule
    {
        kOriginalFileName,
        kDateTime_ContinuousNumber,
        kFileNameAndDateTime_ContinuousNumber
    }

    public enum _GtrWatchFolderExistingFileRule
    {
        kConvertUntreatedFiles,
        kConvertUntreatedAndFailedFiles,
        kDoNothing
    }

    public interface IPropertyPage
    {
    }

    public interface IGtrWatchFolderInfo
    {
    }

    public interface IGtrWatchFolderSettings
    {
        void RemoveWatchFolderInfo(ref Guid watchFolderInfoId);
    }

    public interface CXREServiceWatchFolderInfo : IGtrWatchFolderInfo
    {
        string WatchFolderPath { get; set; }
        string OutputFolderPath { get; set; }
        object ExporterObjectIdentifier { get; set; }
        bool Enabled { get; set; }
        Guid WatchFolderSettingId { get; set; }
        bool WatchSubFolders { get; set; }
        bool DuplicateHierarchy { get; set; }
        bool OnlyGrowing { get; set; }
    }

    public interface IXREServiceWatchFolderSettings : IGtrWatchFolderSettings
    {
        _GtrWatchFolderPostConversionRule PostConversionRequest { get; set; }
        _GtrWatchFolderSameNameRule SameNameRule { get; set; }
        _GtrWatchFolderNameRule NameRule { get; set; }
        _GtrWatchFolderExistingFileRule ExistingFileRule { get; set; }
        bool TryGetWatchInfo(ref Guid id, out CXREServiceWatchFolderInfo ppWatchFolderInfo);
        void AddWatchInfo(CXREServiceWatchFolderInfo pWatchFolderInfo);
    }

    public interface CXREServiceWatchFolderSettings : IXREServiceWatchFolderSettings
    {
    }

    public interface CXREUnhandledFileInfo
    {
        string Name { get; set; }
        _FILETIME DateTimeModified { get; set; }
        ulong size { get; set; }
    }

    public interface CXREUnhandledFileJobInfo
    {
        void set_WatchInfoId(ref Guid pWatchFolderSettingId);
        Guid get_WatchInfoId();
        void set_JobId(ref Guid pJobId);
        Guid get_JobId();
        int CreationResult { get; set; }
        string CreationMessage { get; set; }
        int JobResult { get; set; }
        string JobMessage { get; set; }
    }

    /// <summary>The engine calls these to keep its records of files that no job has handled yet.</summary>
    public interface IWatchFolderUnhandledFiles
    {
        void AddFileInfo(string watchFolder, CXREUnhandledFileInfo pFileInfo);
        CXREUnhandledFileInfo FindFileInfo(string watchedFolder, string file_name);
        void UpdateFileInfo(string watchedFolder, CXREUnhandledFileInfo pFileInfo);
        void RemoveFileInfo(string watchedFolder, string fileName);
        void AddJobInfo(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo);
        CXREUnhandledFileJobInfo FindJobInfo(string watchedFolder, string file_name, ref Guid WatchFolderSettingId);
        void UpdateJobInfo(string watchedFolder, string file_name, CXREUnhandledFileJobInfo pJobInfo);
        void RemoveJobInfo(string watchedFolder, string file_name, ref Guid WatchFolderSettingId);
        void RemoveAllFile();
    }

    /// <summary>The engine calls this when a file is added to a watched folder.</summary>
    public interface IXREWatchCB
    {
        void OnWatchFolderAdded(string szWatchFolder, string szNewFile, ref Guid optWatchFolderSettingId);
    }

    public interface IXREWatch
    {
        CXREServiceWatchFolderSettings CreateWatchFolderSettings();
        CXREServiceWatchFolderInfo CreateWatchFolderInfo();
        bool ResolveShortcut(string lpszLinkFile, out string pbstrPath);
        void SetWatchFolderSettings(CXREServiceWatchFolderSettings pWatchFolderSettings);
        CXREServiceWatchFolderSettings GetWatchFolderSettings();
        void StartTranscodeUnhandledFiles(ref Guid optWatchFolderSettingId);
        void UpdateJobInfo(ref Guid job_id, int job_result, string job_message);
        void AddJobInfo(string watchedFolder, string file_name, bool DuplicateHierarchy, ref Guid WatchFolderSettingId, int job_creation_result, ref Guid opt_job_id);
        void SetWatchFolderAddedHandler(IXREWatchCB pCallback);
        void StartWatch(string WatchFolder, bool bWatchSubtree);
        void StopWatch(string WatchFolder, bool bWatchSubtree);
        bool FindFirstStarted(out string pWatchFolder, out bool pbWatchSubtree);
        bool FindNextStarted(string WatchFolder, bool bWatchSubtree, out string pWatchFolder, out bool pbWatchSubtree);
        CXREUnhandledFileInfo CreateUnhandledFileInfo();
        CXREUnhandledFileJobInfo CreateUnhandledFileJobInfo();
        void SetWatchUnhandledFileInfo(IWatchFolderUnhandledFiles UnhandledFileInfo);
    }
}
