/*
 * Writes a manifest resource from an assembly to a file. For a zipped resource, it first writes
 * the zip to a given path and then extracts it into a directory. When no assembly is passed, the
 * executing assembly is used. Each method wraps any failure in an Exception that names the
 * resource.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace SourceCode.Forms.Utilities
{
	public class EmbeddedResourceHelper : IEmbeddedResourceHelper
	{
		public void CopyEmbeddedResourceToFile(string resourceName, string filePath, Assembly resourceAssembly = null)
		{
			try
			{
				if (resourceAssembly == null)
				{
					resourceAssembly = Assembly.GetExecutingAssembly();
				}

				using (var resourceStream = resourceAssembly.GetManifestResourceStream(resourceName))
				{
					if (resourceStream == null)
					{
						// GetManifestResourceStream returns null for an unknown name; this turns
						// that into a FileNotFoundException, which the catch below then wraps.
						throw new FileNotFoundException($"Embedded resource \"{resourceName}\" not found.");
					}

					// File.Create overwrites any file already at this path.
					using (Stream fileStream = File.Create(filePath))
					{
						resourceStream.CopyTo(fileStream);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception($"Failed to copy embedded resource \"{resourceName}\" to file.", ex);
			}
		}

		public void ExtractZippedEmbeddedResourceToDirectory(string resourceName, string zipFilePath, string destinationDirectory, Assembly resourceAssembly = null)
		{
			try
			{
				if (resourceAssembly == null)
				{
					resourceAssembly = Assembly.GetExecutingAssembly();
				}

				CopyEmbeddedResourceToFile(resourceName, zipFilePath, resourceAssembly);

				// This overload does not overwrite, so it throws if an entry's target file already
				// exists. The zip file stays on disk afterwards.
				ZipFile.ExtractToDirectory(zipFilePath, destinationDirectory);
			}
			catch (Exception ex)
			{
				throw new Exception($"Failed to extract zipped embedded resource \"{resourceName}\" to directory.", ex);
			}
		}
	}
}
