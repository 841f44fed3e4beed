using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// Conditions and file filters of the package actions.
	/// </summary>
	public static class PackageHelper
	{
		/// <summary>
		/// A condition is "true" or "false", or variables and smart variables (e.g. [Not([IsClean])])
		/// that resolve to one of them; anything else does not hold.
		/// </summary>
		public static bool ConditionValid(string condition)
		{
			if (string.IsNullOrWhiteSpace(condition))
			{
				return true;
			}

			var result = VariableHelper.CheckSimpleCondition(condition.Trim())
				?? VariableHelper.CheckSimpleCondition((SmartVariables.GetSmartVariable(condition.Trim()) ?? string.Empty).Trim());
			if (result == null)
			{
				Log.Write($"Condition '{condition}' does not resolve to true or false.");
			}
			return result ?? false;
		}

		/// <summary>
		/// True when the file name matches a whitelist pattern (or there is no whitelist) and no
		/// blacklist pattern; patterns take * and ?.
		/// </summary>
		public static bool StringMatchesCriteria(string candidate, string[] whitelists, string[] blacklists)
		{
			var name = Path.GetFileName(candidate.Replace('\\', '/'));
			return (whitelists == null || whitelists.Any(pattern => Matches(name, pattern)))
				&& (blacklists == null || !blacklists.Any(pattern => Matches(name, pattern)));
		}

		private static bool Matches(string name, string pattern)
		{
			var regex = "^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return Regex.IsMatch(name, regex, RegexOptions.IgnoreCase);
		}
	}
}
