/*
 * Holds the watch rules in a one-to-one row that uses ConfigId as its key. Detection rules are
 * saved as a JSON column and left out of JSON output.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace XREService.Models
{
	public class WatchSetting
	{
		[JsonIgnore]
		public int ConfigId { get; set; }
		
		public PostConversionRule PostConversionRule { get; set; }
		
		public SameNameRule SameNameRule { get; set; }
		
		[JsonIgnore]
		public ISet<DetectionRule> DetectionRules { get; set; }
		
		public NameRule NameRule { get; set; }
		
		public ExistingFileRule ExistingFileRule { get; set; }
	}
}
