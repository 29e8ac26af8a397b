/*
 * Holds the project folder path, history retention days and watch setting; its key is left out of
 * JSON output.
 */
using Newtonsoft.Json;

namespace XREService.Models
{
	public class Config
	{
		[JsonIgnore]
		public int ConfigId { get; set; }
		public string ProjectFolderPath { get; set; }
		public int DaysKeepHistory { get; set; }
		public WatchSetting WatchSetting { get; set; }
	}
}
