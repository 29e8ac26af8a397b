/*
 * Records files found in a watch folder along with their attempts to create jobs. Each
 * UnhandledJob points back to its file through UnhandledFileId and holds a create result, a
 * message and an optional detail.
 */
using System;
using System.Collections.Generic;

namespace XREService.Models
{
  public class UnhandledFile
  {
    public long UnhandledFileId { get; set; }
    public string WatchFolder { get; set; }
    public string FileName { get; set; }
    public ulong Size { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public ICollection<UnhandledJob> UnhandledFileJobs { get; set; }
  }

  public class UnhandledJob
  {
    public long UnhandledJobId { get; set; }
    public Guid WatchInfoId { get; set; }
    public int? CreateResult { get; set; }
    public string CreateMessage { get; set; }
    public long UnhandledFileId { get; set; }
    /// <summary>
    /// Optional result record, which carries the same UnhandledJobId as this job.
    /// </summary>
    public UnhandledJobDetail UnhandledJobDetail { get; set; }
  }

  public class UnhandledJobDetail
  {
    public long UnhandledJobId { get; set; }
    /// <summary>
    /// Id of the job this detail reports on, kept with its result code and message.
    /// </summary>
    public Guid JobId { get; set; }
    public int? Result { get; set; }
    public string ResultMessage { get; set; }
  }
}
