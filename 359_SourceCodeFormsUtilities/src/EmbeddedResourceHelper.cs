using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper/utility methods for copying embedded resources to files.
    /// </summary>
    public class EmbeddedResourceHelper : IEmbeddedResourceHelper
    {
        /// <summary>
        /// Copies an embedded resource to a file.
        /// </summary>
        /// <param name="resourceName">Name of resource to copy.</param>
        /// <param name="filePath">Destination path of file to copy resource to.</param>
        /// <param name="resourceAssembly">
        /// <see cref="Assembly"/> where the embedded resource is found. Defaults
        /// to the current executing assembly if null.
        /// </param>
        public void CopyEmbeddedResourceToFile(string resourceName, string filePath, Assembly resourceAssembly = null)
        {
            try
            {
                if (resourceAssembly == null)
                {
                    // This is the utilities assembly itself, not the caller's assembly.
                    resourceAssembly = Assembly.GetExecutingAssembly();
                }

                // Null when no resource has exactly this manifest name.
                using (Stream resourceStream = resourceAssembly.GetManifestResourceStream(resourceName))
                {
                    if (resourceStream == null)
                    {
                        throw new FileNotFoundException(string.Format("Embedded resource \"{0}\" not found.", resourceName));
                    }

                    // File.Create overwrites an existing file at filePath.
                    using (FileStream fileStream = File.Create(filePath))
                    {
                        resourceStream.CopyTo(fileStream);
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure, including a missing resource, arrives as a plain Exception; the
                // cause is in InnerException.
                throw new Exception(string.Format("Failed to copy embedded resource \"{0}\" to file.", resourceName), exception);
            }
        }

        /// <summary>
        /// Copies a zipped embedded resource to temporary file and extracts its contents to a directory.
        /// </summary>
        /// <param name="resourceName">Name of resource to copy.</param>
        /// <param name="zipFilePath">Path to temporary file where zipped embedded resource will be copied to before extraction.</param>
        /// <param name="destinationDirectory">Path to destination directory where embedded resource will be extracted.</param>
        /// <param name="resourceAssembly">
        /// <see cref="Assembly"/> where the embedded resource is found. Defaults
        /// to the current executing assembly if null.
        /// </param>
        public void ExtractZippedEmbeddedResourceToDirectory(string resourceName, string zipFilePath, string destinationDirectory, Assembly resourceAssembly = null)
        {
            try
            {
                if (resourceAssembly == null)
                {
                    resourceAssembly = Assembly.GetExecutingAssembly();
                }

                // The zip copy stays at zipFilePath after extraction; nothing here deletes it.
                CopyEmbeddedResourceToFile(resourceName, zipFilePath, resourceAssembly);
                // Throws if any extracted file already exists in destinationDirectory. The
                // directory is created when missing.
                ZipFile.ExtractToDirectory(zipFilePath, destinationDirectory);

            }
            catch (Exception exception)
            {
                // A copy failure is wrapped twice, once by CopyEmbeddedResourceToFile and once
                // here.
                throw new Exception(string.Format("Failed to extract zipped embedded resource \"{0}\" to directory.", resourceName), exception);
            }
        }
    }
}
