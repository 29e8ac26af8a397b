/*
 * Enumerations for watch and export configuration: job kind, priority, how files are detected and
 * named, what happens on name clashes, to existing files and to converted sources, and closed
 * caption handling.
 */
using System.Collections.Concurrent;

namespace XREService.Models
{
    public enum JobType : int
    {
        EdiusProject = 0,
        ExportPreset = 1
    }

    public enum Priority : int
    {
        /// <summary>
        /// Priorities are spaced rather than consecutive (Low 100, Normal 500, High 1000), so
        /// comparing their numbers orders them.
        /// </summary>
        Low = 100,
        Normal = 500,
        High = 1000
    }

    public enum DetectionRule : int
    {
        AddedFile = 0,
        RenamedFile = 1,
        ModifiedFile = 2
    }

    public enum NameRule : int
    {
        SourceFileName = 0,
        DateTime = 1,
        SourceFileNameAndDateTime = 2
    }

    public enum SameNameRule : int
    {
        Overwrite = 0,
        AddIncrementedNumber = 1
    }

    public enum ExistingFileRule : int
    {
        ConvertUntreatedFile = 0,
        ConvertUntreatedAndFailedFile = 1,
        DoNothing = 2
    }

    public enum PostConversionRule : int
    {
        MoveSourceFile = 0,
        DeleteSourceFile = 1,
        None = 2
    }

    public enum ClosedCaptionMode : int
    {
        None = 0,
        BurnIn = 1,
        Embed = 2,
        Sidecar = 3
    }

    public enum ClosedCaptionBurnInType : int
    {
        CEA608 = 0,
        CEA708 = 1
    }
}
