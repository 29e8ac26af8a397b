/*
 * Describes a watch folder setup with a unique name: source and output locations, folder options
 * and its own export info. That export info can't be deleted while this row references it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace XREService.Models
{
	public class WatchInfo
	{
		public Guid WatchInfoId { get; set; }
		
		[Required]
		public string WatchInfoName { get; set; }
		
		public bool Enabled { get; set; }
		
		public Source WatchFolder { get; set; }
		
		public Destination OutputFolder { get; set; }
		
		public bool WatchSubFolders { get; set; }
		
		public bool DuplicateHierarchy { get; set; }
		
		public bool OnlyGrowing { get; set; }
		
		public ExportInfo ExportInfo { get; set; }
	}
}
