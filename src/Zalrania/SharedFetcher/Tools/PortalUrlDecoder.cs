/*
 * Pulls identifiers and a domain out of portal URLs with regular expressions. Each method returns
 * the matched text, or an empty string when nothing matches.
 */
using System.Text.RegularExpressions;

namespace Zalrania.SharedFetcher.Tools
{
	public class PortalUrlDecoder {

		/// <summary>
		/// For ".../abc123_def456", MID gives abc123 and SID gives def456; each needs six or more
		/// letters or digits.
		/// </summary>
		public static string ExpressionMID(string expression) {
			string pattern = @"(?<=\/)([a-zA-Z0-9]{6,})((?=_)|$)"; 
			Regex rgx = new Regex(pattern);
			Match matchRes = rgx.Match(expression); 
			return matchRes.Value;
		}

		public static string ExpressionSID(string expression) {
			string pattern = @"(?<=_)([a-zA-Z0-9]{6,})$"; 
			Regex rgx = new Regex(pattern);
			Match matchRes = rgx.Match(expression); 
			return matchRes.Value;
		}

		public static string ExpressionDomain(string url) {
			
			string pattern = @"^(?:http\.)?(.*?)\.(?:(wf)|(com)|(io)|(example))";
			Regex rgx = new Regex(pattern);
			Match matchRes = rgx.Match(url); 
			return matchRes.Value;
		}
	}
}
