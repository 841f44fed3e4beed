// Stand-in for SourceCode.Web.Less's compiler, whose LESS engine is not to be had here. It compiles the part of LESS that
// variable sheets use: @import of files beside the sheet, comments, and @variables (the last definition wins, values may
// name other variables). Mixins, nesting, operations and functions are left as written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using dotless.Core.Loggers;

namespace SourceCode.Web.Less
{
	public class LessCompiler
	{
		private static readonly Regex Import = new Regex(@"@import\s+(?:\([^)]*\)\s*)?[""']([^""']+)[""']\s*;");
		private static readonly Regex Comment = new Regex(@"/\*.*?\*/|(?<![:""'])//[^\r\n]*", RegexOptions.Singleline);
		private static readonly Regex Declaration = new Regex(@"^[ \t]*@([\w-]+)[ \t]*:[ \t]*([^;{}]*);[ \t]*\r?\n?", RegexOptions.Multiline);
		private static readonly Regex Reference = new Regex(@"@\{?([\w-]+)\}?");
		private static readonly HashSet<string> AtRules = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "media", "import", "charset", "font-face", "keyframes", "supports", "page", "namespace" };

		private readonly ILogger _logger;

		public LessCompiler()
		{
		}

		public LessCompiler(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Gives the variables (name to value) declared ahead of a sheet, from its file name and folder.
		/// </summary>
		public Func<string, string, Dictionary<string, string>> GetFileVariables { get; set; }

		/// <summary>
		/// Compiles each .less sheet of the folder (not those whose name matches the blacklist pattern) to a .css
		/// file beside it, with the file variables declared ahead of it. A sheet that fails is recorded and logged.
		/// </summary>
		public CompileDirectoryResult CompileDirectory(string directory, string blacklistFileRegex)
		{
			var result = new CompileDirectoryResult(directory);
			Regex blacklist = String.IsNullOrEmpty(blacklistFileRegex) ? null : new Regex(blacklistFileRegex, RegexOptions.IgnoreCase);
			foreach (string file in Directory.GetFiles(directory, "*.less"))
			{
				string fileName = Path.GetFileName(file);
				if (blacklist != null && blacklist.IsMatch(fileName))
					continue;

				string less = File.ReadAllText(file);
				var variables = GetFileVariables?.Invoke(fileName, directory);
				if (variables != null)
				{
					foreach (var variable in variables)
						less = less.Replace("@{" + variable.Key + "}", variable.Value.Trim('"'));
					string declarations = String.Empty;
					foreach (var variable in variables)
						declarations += "@" + variable.Key + ": " + variable.Value + ";\n";
					less = declarations + less;
				}

				LessCompileResult compiled = LessToCss(less, directory);
				if (compiled.IsSuccess)
				{
					string css = Path.ChangeExtension(file, ".css");
					File.WriteAllText(css, compiled.Css);
					result.CompiledFiles.Add(css);
					_logger?.Info("Compiled " + file);
				}
				else
				{
					result.Errors[file] = compiled.Error;
					_logger?.Error(file + ": " + compiled.Error);
				}
			}
			return result;
		}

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
