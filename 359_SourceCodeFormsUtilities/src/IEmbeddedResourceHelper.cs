/*
 * Contract for writing an assembly's embedded resource to a file, or for extracting a zipped
 * resource into a directory by way of a zip file.
 */
using System.Reflection;

namespace SourceCode.Forms.Utilities
{
	public interface IEmbeddedResourceHelper
	{
		void CopyEmbeddedResourceToFile(string resourceName, string filePath, Assembly resourceAssembly = null);

		void ExtractZippedEmbeddedResourceToDirectory(string resourceName, string zipFilePath, string destinationDirectory, Assembly resourceAssembly = null);
	}
}
