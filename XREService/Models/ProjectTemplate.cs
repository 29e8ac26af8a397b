/*
 * Describes a project template with a unique name and a path; deleting it also deletes the export
 * infos that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace XREService.Models
{
	public class ProjectTemplate
	{
		public Guid ProjectTemplateId { get; set; }
		
		[Required]
		public string ProjectTemplateName { get; set; }
		
		[Required]
		public string ProjectTemplatePath { get; set; }
		
		[JsonIgnore]
		public ICollection<ExportInfo> ExportInfos { get; set; }
	}
}
