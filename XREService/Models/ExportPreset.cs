/*
 * Describes an export preset whose name the context keeps unique. Its file extension list is
 * stored in one JSON text column, and the export infos that use it are left out of JSON output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace XREService.Models
{
	public class ExportPreset
	{
		public Guid ExportPresetId { get; set; }
		
		[Required]
		public string ExportPresetName { get; set; }
		
		[Required]
		public string ExportPresetVisibleName { get; set; }
		
		[Required]
		public string Contents { get; set; }
		
		public int StaticCapability { get; set; }
		
		public int? StaticCapabilityMask { get; set; }
		
		public int DynamicCapability { get; set; }
		
		public int? DynamicCapabilityMask { get; set; }
		
		public int? ExporterPassThroughDataType { get; set; }
		
		public int? ExporterPassThroughDataTypeMask { get; set; }
		
		public bool CustomFolderSelectionDialog { get; set; }
		
		/// <summary>
		/// Saved as a JSON array string, and compared element by element, so adding to the list in
		/// place still counts as a change.
		/// </summary>
		public ICollection<string> FileExtentions { get; set; }
		
		[JsonIgnore]
		public ICollection<ExportInfo> ExportInfos { get; set; }
	}
}
