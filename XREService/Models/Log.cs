/*
 * A timestamped log entry of a given category for a job, with its keys hidden from JSON.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace XREService.Models
{
  public class Log
  {
    [JsonIgnore]
    public long LogId { get; set; }
    [JsonIgnore]
    public Guid JobId { get; set; }
    public DateTime? DateTime { get; set; }
    public LogCategory Category { get; set; }
    public string Content { get; set; }
  }
}
