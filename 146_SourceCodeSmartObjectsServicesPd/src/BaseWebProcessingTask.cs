/*
 * Common base for the tasks that turn a downloaded resource into text for the parsed output. It
 * carries each resource's addresses, file name, extension, logger and start index. Its static
 * constructor runs once, before the first use of any derived task. It fixes the shared cache
 * folder and log folder under the common application data folder, empties both of their files, or
 * creates them level by level when missing. CssTask and ImageTask write their files into FilePath,
 * and MessageLogger and ResourceParser write logs into LogFilePath.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    abstract class BaseWebProcessingTask : ParseHierarchy, IWebProcessingTask
    {
        public Uri BaseUri { get; set; }
        public Uri CurrentUri { get; set; }
        public string FileName { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// Static and shared by every task, this path always ends in "//", so callers append a bare
        /// file name to it.
        /// </summary>
        public static string FilePath { get; set; }

        public static string LogFilePath { get; set; }

        public MessageLogger MessageLogger { get; set; }

        public int StartIndex { get; set; }

        /// <summary>
        /// Implementations read the downloaded stream and return the text that replaces the
        /// resource URL. In CssTask and ImageTask that text is a quoted file URI pointing into the
        /// cache folder.
        /// </summary>
        abstract public Task<string> ProcessReponse(Stream result);

        static BaseWebProcessingTask()
        {
            string[] cacheFolderPath = new string[] { "CALRELIO", "SourceCode.SmartObjects.Services.PdfConverter", "Cache" };
            string[] logFolderPath = new string[] { "CALRELIO", "SourceCode.SmartObjects.Services.PdfConverter", "Logs" };

            // Backslashes are replaced so that every path built here uses "//" as its separator.
            string localCommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).Replace("\\", "//");

            FilePath = localCommonApplicationData + "//" + string.Join("//", cacheFolderPath) + "//";
            // Impersonating the zero token runs the folder work under the process's own identity,
            // not a caller being impersonated. The previous identity comes back when the context
            // is disposed.
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                // Files left by an earlier run are deleted at type initialization, but subfolders
                // are left in place.
                if (Directory.Exists(FilePath))
                {
                    foreach (string filePath in Directory.EnumerateFiles(FilePath, "*.*"))
                    {
                        File.Delete(filePath);
                    }
                }
                else
                {
                    // Each level of the path is created in turn when it is missing.
                    StringBuilder fileBuilderPath = new StringBuilder();
                    fileBuilderPath.Append(localCommonApplicationData);
                    foreach (string folderName in cacheFolderPath)
                    {
                        fileBuilderPath.Append("//");
                        fileBuilderPath.Append(folderName);
                        if (!Directory.Exists(fileBuilderPath.ToString()))
                        {
                            Directory.CreateDirectory(fileBuilderPath.ToString());
                        }
                    }
                }
            }

            // Same steps as the cache folder: old log files are deleted, or the folders are
            // created.
            LogFilePath = localCommonApplicationData + "//" + string.Join("//", logFolderPath) + "//";
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                if (Directory.Exists(LogFilePath))
                {
                    foreach (string filePath in Directory.EnumerateFiles(LogFilePath, "*.*"))
                    {
                        File.Delete(filePath);
                    }
                }
                else
                {
                    StringBuilder fileBuilderPath = new StringBuilder();
                    fileBuilderPath.Append(localCommonApplicationData);
                    foreach (string folderName in logFolderPath)
                    {
                        fileBuilderPath.Append("//");
                        fileBuilderPath.Append(folderName);
                        if (!Directory.Exists(fileBuilderPath.ToString()))
                        {
                            Directory.CreateDirectory(fileBuilderPath.ToString());
                        }
                    }
                }
            }
        }
    }
}
