// Stand-in for SourceCode.Web.Less's compiler, whose LESS engine is not to be had here. It compiles the part of LESS that
// variable sheets use: @import of files beside the sheet, comments, and @variables (the last definition wins, values may
// name other variables). Mixins, nesting, operations and functions are left as written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SourceCode.Web.Less
{
	public class LessCompiler
	{
		private static readonly Regex Import = new Regex(@"@import\s+(?:\([^)]*\)\s*)?[""']([^""']+)[""']\s*;");
		private static readonly Regex Comment = new Regex(@"/\*.*?\*/|(?<![:""'])//[^\r\n]*", RegexOptions.Singleline);
		private static readonly Regex Declaration = new Regex(@"^[ \t]*@([\w-]+)[ \t]*:[ \t]*([^;{}]*);[ \t]*\r?\n?", RegexOptions.Multiline);
		private static readonly Regex Reference = new Regex(@"@\{?([\w-]+)\}?");
		private static readonly HashSet<string> AtRules = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "media", "import", "charset", "font-face", "keyframes", "supports", "page", "namespace" };

		/// <summary>
		/// Compiles the sheet; imports are read from the directory. An undefined variable, a
		/// variable that names itself, or a missing import fails the compile.
		/// </summary>
		public LessCompileResult LessToCss(string less, string directory)
		{
			try
			{
				string source = Comment.Replace(Inline(less ?? String.Empty, directory, 0), String.Empty);

				var variables = new Dictionary<string, string>();
				foreach (Match match in Declaration.Matches(source))
					variables[match.Groups[1].Value] = match.Groups[2].Value.Trim();

				string css = Declaration.Replace(source, String.Empty);
				return new LessCompileResult(Resolve(css, variables, 0).Trim(), null);
			}
			catch (Exception e) when (e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
			{
				return new LessCompileResult(null, e.Message);
			}
		}

		private static string Inline(string less, string directory, int depth)
		{
			if (depth > 16)
				throw new InvalidOperationException("Imports nest too deep.");

			return Import.Replace(less, match =>
			{
				string path = Path.Combine(directory ?? String.Empty, match.Groups[1].Value);
				if (!File.Exists(path) && File.Exists(path + ".less"))
					path += ".less";
				return Inline(File.ReadAllText(path), Path.GetDirectoryName(path), depth + 1);
			});
		}

		private static string Resolve(string text, Dictionary<string, string> variables, int depth)
		{
			if (depth > 32)
				throw new InvalidOperationException("A variable refers to itself.");

			return Reference.Replace(text, match =>
			{
				string name = match.Groups[1].Value;
				string value;
				if (variables.TryGetValue(name, out value))
					return Resolve(value, variables, depth + 1);
				if (AtRules.Contains(name))
					return match.Value;
				throw new InvalidOperationException(String.Format("variable @{0} is undefined", name));
			});
		}
	}
}
