using System.IO;
using System.Reflection;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.ProcessFields
{
	/// <summary>
	/// Static Class
	/// </summary>
	public static class StaticClass
	{
		/// <summary>
		/// Gets the embedded resource.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public static string GetEmbeddedResource(string filename)
		{
			// Resolves against this assembly, whoever the caller is, unlike
			// Shared.GetResourceString.
			Assembly assembly = Assembly.GetExecutingAssembly();
			return GetEmbeddedResource(filename, assembly);
		}

		/// <summary>
		/// Gets the embedded resource.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <param name="assembly">The assembly.</param>
		public static string GetEmbeddedResource(string filename, Assembly assembly)
		{
			// An unknown name gives a null stream, and the reader constructor then throws.
			using (Stream stream = assembly.GetManifestResourceStream(filename))
				using (var streamReader = new StreamReader(stream))
					return streamReader.ReadToEnd();
		}

		/// <summary>
		/// Creates the process field.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="description">Description</param>
		/// <param name="value">Value</param>
		/// <param name="metaData">MetaData</param>
		/// <param name="schemaURI">URI</param>
		public static void CreateProcessField(Process process, string name, string description, string value, string metaData, string schemaURI)
		{
			// Existing fields are left untouched; value, metadata and schema are only set on
			// creation.
			if (process.XmlFields.Contains(name)) return;

			var xmlfield = new XmlField(name) { Description = description };

			xmlfield.Value = value;
			xmlfield.MetaData = metaData;
			// Point schema location for intellisense.
			xmlfield.SchemaURI = schemaURI;
			process.XmlFields.Add(xmlfield);
		}

	}
}
