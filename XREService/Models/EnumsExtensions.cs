/*
 * Enumerations for job state, change and event kinds, log result categories and resource types.
 */
namespace XREService.Models
{
    public enum State
    {
        /// <summary>
        /// Invalid is 0, so a default State is Invalid; the other members count up from 1 in
        /// declaration order, so reordering them changes their numbers.
        /// </summary>
        Invalid = 0,
        Waiting,
        Loading,
        InProgress,
        Cancelling,
        Finished,
        Cancelled,
        Error,
        Pause,
        Stop
    }

    public enum ChangeEvent
    {
        Any = 0,
        Add,
        Remove,
        Update
    }

    public enum EventCategory
    {
        Insert = 0,
        Delete,
        Update
    }

    public enum LogCategory
    {
        Invalid = 0,
        Success,
        Warning,
        Error
    }

    public enum ResourceType
    {
        Any = 0,
        Config,
        Job,
        WatchInfo,
        ExportPreset,
        ProjectTemplate
    }
}
