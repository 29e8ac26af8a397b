/*
 * Holds the export options that a watch info or a job carries. It is serialized without its key
 * and must reference an export preset, while the project template is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace XREService.Models
{
	public class ExportInfo
	{
		[JsonIgnore]
		public Guid ExportInfoId { get; set; }
		
		[Required]
		public Guid ExportPresetId { get; set; }
		
		/// <summary>
		/// Deleting the referenced project template also deletes this row, as the context's cascade
		/// rule sets.
		/// </summary>
		public Guid? ProjectTemplateId { get; set; }
		
		public bool ExportTo16bit2ch { get; set; }
		
		public bool DisplayTimecode { get; set; }
		
		public bool ExportBetweenInOut { get; set; }
		
		public bool ExportGrowing { get; set; }
		
		public bool RestripeTimeCode { get; set; }
		
		public string StartTimeCode { get; set; }
		
		public ClosedCaptionMode? ClosedCaptionMode { get; set; }
		
		public string ClosedCaptionSidecarMatchName { get; set; }
		
		public ClosedCaptionBurnInType? ClosedCaptionBurnInType { get; set; }
		
		public int? ClosedCaptionBurnInStream { get; set; }
	}
}
