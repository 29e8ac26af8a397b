/*
 * Matches a whole string against a case-insensitive wildcard pattern, as used for subscription key
 * path filters.
 */
using System.Text.RegularExpressions;

namespace XREService.Models
{
	public static class StringExtensions
	{
		public static bool Globbing(this string str, string pattern)
		{
			return new Regex(
				"^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".")
				    + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(str);
		}
	}
}
