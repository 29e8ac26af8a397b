/*
 * Describes a job with its source, destinations, timing, result fields, detail, export info and
 * logs. Attributes is exposed as a JObject but held as a compact JSON string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace XREService.Models
{
  public class Job
  {
    public Guid JobId { get; set; }
    [Required]
    public string JobName { get; set; }
    public Priority Priority { get; set; }
    [NotMapped]
    public Fraction Progress { get; set; } = new Fraction { Numerator = 0, Denominator = 1 };
    public State State { get; set; }
    [Required]
    public Source Source { get; set; }
    public List<Destination> Destinations { get; set; }
    public string RenderedResult { get; set; }
    public int? RenderedHresult { get; set; }
    public string Comment { get; set; }
    public string SendBy { get; set; }
    public string ProcessBy { get; set; }
    public DateTime? CreationTimeUtc { get; set; }
    public DateTime? StartTimeUtc { get; set; }
    public DateTime? EndTimeUtc { get; set; }
    public DateTime? LastUpdateTimeUtc { get; set; }
    public Detail Detail { get; set; }
    public ExportInfo ExportInfo { get; set; }

    public List<Log> Logs { get; set; }

    /// <summary>
    /// Compact JSON text of Attributes, or null when Attributes was set to null.
    /// </summary>
    private string _attributes = null;
    [NotMapped]
    public JObject Attributes {
      get {
        // Each read parses the stored text into a new JObject, and null or empty text gives {}.
        // Changing the returned object does not alter the job unless it is assigned back.
        return JsonConvert.DeserializeObject<JObject>(string.IsNullOrEmpty(_attributes) ? "{}" : _attributes);
      }
      set {
        // Formatting.None stores the JSON without indentation.
        _attributes = value?.ToString(Formatting.None);
      }
    }
  }
}
