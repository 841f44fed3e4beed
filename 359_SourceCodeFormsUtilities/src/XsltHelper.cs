/*
 * Applies XSLT stylesheets to XML strings and returns the output text, compiling each stylesheet
 * once and reusing the compiled form. Stylesheets come either from a file path or from an assembly
 * resource, and each source has its own cache of Lazy wrappers, so concurrent first calls compile
 * a stylesheet only once. Parameters are passed as string arguments with no namespace.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

namespace SourceCode.Forms.Utilities
{
	public static class XsltHelper
	{
		/// <summary>
		/// Path keys compare case-insensitively, so "A.xslt" and "a.xslt" share one entry. Paths
		/// are not normalized, so a relative path and an absolute path to the same file compile
		/// twice.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Lazy<XslCompiledTransform>> _pathTransformCache =
			new ConcurrentDictionary<string, Lazy<XslCompiledTransform>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Keys are the assembly full name, "|" and the resource name, compared ordinally because
		/// manifest resource lookup is case-sensitive.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Lazy<XslCompiledTransform>> _resourceTransformCache =
			new ConcurrentDictionary<string, Lazy<XslCompiledTransform>>(StringComparer.Ordinal);

		public static string Transform(string xml, string xsltPath, Dictionary<string, string> parameters)
		{
			// Under contention GetOrAdd may create extra Lazy wrappers, but only one is stored,
			// and its Value compiles once. A compile failure is cached by the Lazy and rethrown on
			// later calls for the same path, with no retry.
			var transform = _pathTransformCache.GetOrAdd(xsltPath, key => new Lazy<XslCompiledTransform>(() => CreatePathTransform(key))).Value;

			// Null xml is read as an empty string.
			using (var inputReader = new StringReader(xml ?? string.Empty))
			using (var xmlReader = XmlHelper.CreateXmlReader(inputReader, XmlHelper.DocumentReaderSettings))
			using (var outputWriter = new StringWriter())
			using (var xmlWriter = XmlWriter.Create(outputWriter, transform.OutputSettings))
			{
				transform.Transform(xmlReader, CreateArguments(parameters), xmlWriter);
				// Flush pushes buffered output into the StringWriter before its text is read.
				xmlWriter.Flush();

				return outputWriter.ToString();
			}
		}

		public static string Transform(string xml, Assembly assembly, string resourceName, Dictionary<string, string> parameters)
		{
			var key = assembly.FullName + "|" + resourceName;
			var transform = _resourceTransformCache
				.GetOrAdd(key, _ => new Lazy<XslCompiledTransform>(() => CreateResourceTransform(assembly, resourceName))).Value;

			using (var inputReader = new StringReader(xml ?? string.Empty))
			using (var xmlReader = XmlHelper.CreateXmlReader(inputReader, XmlHelper.DocumentReaderSettings))
			using (var outputWriter = new StringWriter())
			using (var xmlWriter = XmlWriter.Create(outputWriter, transform.OutputSettings))
			{
				transform.Transform(xmlReader, CreateArguments(parameters), xmlWriter);
				xmlWriter.Flush();

				return outputWriter.ToString();
			}
		}

		private static XslCompiledTransform CreatePathTransform(string xsltPath)
		{
			var transform = new XslCompiledTransform();

			// FileShare.Read lets other readers open the file while it loads.
			using (var stream = new FileStream(xsltPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (var xmlReader = XmlHelper.CreateXmlReader(stream))
			{
				// XsltSettings.Default turns off document() and embedded script, and the null
				// resolver leaves external resources such as imports unresolved.
				transform.Load(xmlReader, XsltSettings.Default, null);
			}

			return transform;
		}

		private static XslCompiledTransform CreateResourceTransform(Assembly assembly, string resourceName)
		{
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
				{
					throw new FileNotFoundException($"Embedded XSLT resource '{resourceName}' was not found in assembly '{assembly.FullName}'.");
				}

				var transform = new XslCompiledTransform();

				using (var xmlReader = XmlHelper.CreateXmlReader(stream))
				{
					transform.Load(xmlReader, XsltSettings.Default, null);
				}

				return transform;
			}
		}

		private static XsltArgumentList CreateArguments(Dictionary<string, string> parameters)
		{
			var arguments = new XsltArgumentList();

			if (parameters != null)
			{
				foreach (var parameter in parameters)
				{
					// Parameters use the empty namespace URI, and a null value is passed as an
					// empty string.
					arguments.AddParam(parameter.Key, string.Empty, parameter.Value ?? string.Empty);
				}
			}

			return arguments;
		}
	}
}
