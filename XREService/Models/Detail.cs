/*
 * Defines the job detail data and the location types it uses. Source, Destination and
 * ClosedCaptionFile all derive from Location, which holds an original path, a display path and an
 * optional Credential. Properties marked JsonIgnore are keys that stay out of JSON payloads.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace XREService.Models
{
  public class Detail
  {
    [JsonIgnore]
    public Guid JobId { get; set; }
    public string ExporterName { get; set; }
    public int? Duration { get; set; }

    /// <summary>
    /// The default 0/1 means a new Detail never has a null frame rate or a zero denominator.
    /// </summary>
    public Fraction FrameRate { get; set; } = new Fraction { Numerator = 0, Denominator = 1 };
    public bool? DropFrameFlag { get; set; }
    public string ProjectName { get; set; }
    public string SequenceName { get; set; }
    public string UserProfileName { get; set; }
    public string WindowsUserName { get; set; }
    public string ComputerName { get; set; }
    public string IpAddress { get; set; }
    public string ApplicationVersion { get; set; }
    public string ProjectFileSerializeVersion { get; set; }
    public ClosedCaptionFile ClosedCaptionFile { get; set; }
  }

  public class Fraction
  {
    public int Numerator { get; set; }
    public int Denominator { get; set; }
  }

  /// <summary>
  /// Both paths are required by validation, while Credential may be null.
  /// </summary>
  public class Location
  {
    [JsonIgnore]
    public long LocationId { get; set; }
    [Required]
    public string OriginalPath { get; set; }
    [Required]
    public string DisplayPath { get; set; }
    public Credential Credential { get; set; }
  }

  public class Source : Location
  {
  }

  public class Destination : Location
  {
  }

  public class ClosedCaptionFile : Location
  {
  }

  public class Credential
  {
    /// <summary>
    /// Holds the LocationId of the Location the credential belongs to. It is hidden from JSON like
    /// the Location key.
    /// </summary>
    [JsonIgnore]
    public long LocationId { get; set; }
    [Required]
    public string UserName { get; set; }
    public string Password { get; set; }
  }
}
