/*
 * Locates template code files on disk and loads them into CodeFile objects.
 * ResolveCodeFileDirectory walks from the configuration folder through DesignTemplates, the
 * extender's language name, the extender's runtime type name and a culture LCID folder.
 * GetTemplateFolderName then descends one further level for each segment of the collection name.
 * GetCodeFilesFromDisk tries the current UI culture first and falls back to en-US. From the chosen
 * folder it takes the first file as the primary code file and every file in its AdditionalFiles
 * subfolder as extra files. Dispose only drops the two references, so the resolver cannot resolve
 * anything afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class CodeFileResolver : IDisposable
    {
        #region Fields
        /// <summary>
        /// Fixed top-level folder under ConfigurationManager.ConfigurationFolder where all
        /// templates live.
        /// </summary>
        private const string RootDirectoryName = "DesignTemplates";
        /// <summary>
        /// Supplies both the language folder name and the type-name folder, so the same resolver
        /// finds different templates for different extender classes.
        /// </summary>
        private Extender _extender;
        /// <summary>
        /// Relative folder path below the culture folder; it is split on
        /// Path.DirectorySeparatorChar, so a value such as "A\B" means two nested folders on
        /// Windows.
        /// </summary>
        private string _codeFileCollectionName;
        private bool _isDisposed = false;
        #endregion

        public CodeFileResolver(Extender extender, string codeFileCollectionName)
        {
            _extender = extender;
            _codeFileCollectionName = codeFileCollectionName;
        }

        /// <summary>
        /// Returns the template folder, or null when any level of the path is missing; only a
        /// missing root throws. With useDefaultLCID false it tries the current UI culture's LCID
        /// folder first and then the en-US one.
        /// </summary>
        private DirectoryInfo ResolveCodeFileDirectory(bool useDefaultLCID)
        {
            string rootPath = Path.Combine(ConfigurationManager.ConfigurationFolder, RootDirectoryName);

            if (!Directory.Exists(rootPath))
            {
                // A missing root is treated as a configuration error and escapes
                // GetCodeFilesFromDisk as DirectoryNotFoundException, unlike every deeper missing
                // folder, which yields null.
                throw new DirectoryNotFoundException();
            }
            else
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(rootPath);
                if (directoryInfo.Exists)
                {
                    // The folder name is the enum member name of the extender's language, not its
                    // numeric value.
                    directoryInfo = new DirectoryInfo(Path.Combine(directoryInfo.FullName, Enum.GetName(typeof(SupportedLanguages), _extender.Language)));
                    if (directoryInfo.Exists)
                    {
                        // Uses the runtime class name, so a WindowsWorkflowExtender and a
                        // CodeExtender read from different sibling folders.
                        directoryInfo = new DirectoryInfo(Path.Combine(directoryInfo.FullName, _extender.GetType().Name));
                        if (directoryInfo.Exists)
                        {
                            string lastDir = directoryInfo.FullName;
                            if (useDefaultLCID)
                            {
                                // Forced fallback: goes straight to the en-US LCID folder (1033)
                                // regardless of the UI culture.
                                directoryInfo = new DirectoryInfo(Path.Combine(lastDir, CultureInfo.GetCultureInfo("en-us").LCID.ToString()));
                            }
                            else
                            {
                                // For example, a German UI culture gives folder "1031"; if that
                                // folder does not exist, the en-US folder "1033" is tried instead.
                                directoryInfo = new DirectoryInfo(Path.Combine(lastDir, CultureInfo.CurrentUICulture.LCID.ToString()));
                                if (!directoryInfo.Exists)
                                {
                                    directoryInfo = new DirectoryInfo(Path.Combine(lastDir, CultureInfo.GetCultureInfo("en-us").LCID.ToString()));
                                }
                            }

                            if (directoryInfo.Exists)
                            {
                                // The culture folder is only the base; the collection-name
                                // segments are still appended below it.
                                return GetTemplateFolderName(directoryInfo);
                            }
                        }
                    }
                }
            }

            // Reached when the language, type-name or culture folder is missing.
            return null;
        }

        /// <summary>
        /// Appends each collection-name segment in turn and stops at the first one that does not
        /// exist, returning null rather than a partial path. For
        /// "Design.DefaultDestinationRule\DestinationRule" this checks two nested folders below the
        /// culture folder.
        /// </summary>
        private DirectoryInfo GetTemplateFolderName(DirectoryInfo templateDirInfo)
        {
            string[] codeFileCollectionNameSplit;
            DirectoryInfo directoryInfo = templateDirInfo;

            codeFileCollectionNameSplit = _codeFileCollectionName.Split(Path.DirectorySeparatorChar);
            foreach (string codeCollectionDir in codeFileCollectionNameSplit)
            {
                directoryInfo = new DirectoryInfo(Path.Combine(directoryInfo.FullName, codeCollectionDir));
                if (!directoryInfo.Exists)
                {
                    directoryInfo = null;
                    break;
                }
            }

            return directoryInfo;
        }

        /// <summary>
        /// Reads the whole file as text through FileInfo.OpenText and closes the reader in the
        /// finally block even when reading fails; any exception is rethrown unchanged to the
        /// caller.
        /// </summary>
        private string GetFileContents(FileInfo file)
        {
            StreamReader sr = null;
            StringBuilder sb;
            try
            {
                sr = file.OpenText();
                sb = new StringBuilder(sr.ReadToEnd());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Entry point used by rule classes. Returns an empty array when no template folder or file
        /// is found, otherwise the primary file followed by any additional files.
        /// </summary>
        public SourceCode.Workflow.Authoring.CodeFile[] GetCodeFilesFromDisk()
        {
            List<SourceCode.Workflow.Authoring.CodeFile> collectedCodeFiles = new List<SourceCode.Workflow.Authoring.CodeFile>();
            DirectoryInfo directoryInfo = ResolveCodeFileDirectory(false);
            // A null folder is turned into zero files so that the same fallback below covers both
            // a missing and an empty culture folder.
            FileInfo[] files = directoryInfo == null ? new FileInfo[0] : directoryInfo.GetFiles();

            // A missing or empty culture folder falls back to the en-US folder, which is resolved
            // again from the root.
            if (files.Length == 0)
            {
                // When the current culture is already en-US, this resolves the same folder again,
                // so an empty folder ends with an empty result.
                directoryInfo = ResolveCodeFileDirectory(true);
                if (directoryInfo == null)
                {
                    return new SourceCode.Workflow.Authoring.CodeFile[0];
                }

                files = directoryInfo.GetFiles();

            }

            // Still zero here means the en-US folder exists but holds no top-level files; the
            // result is then an empty array.
            if (files.Length > 0)
            {

                SourceCode.Workflow.Authoring.CodeFile codeFile = new SourceCode.Workflow.Authoring.CodeFile();
                // Only the first entry returned by GetFiles becomes the primary file; any other
                // top-level files in the folder are ignored.
                codeFile.OriginalFileName = files[0].Name;
                codeFile.Content = GetFileContents(files[0]);
                codeFile.Primary = true;
                collectedCodeFiles.Add(codeFile);

                // Grab the code files in the "AdditionalFiles" subfolder
                if (Directory.Exists(directoryInfo.FullName))
                {
                    // Extra files come from one fixed subfolder. Only its top-level files are
                    // read, and they are added without Primary set.
                    directoryInfo = new DirectoryInfo(Path.Combine(directoryInfo.FullName, "AdditionalFiles"));
                    if (directoryInfo.Exists)
                    {
                        files = directoryInfo.GetFiles();
                        foreach (FileInfo file in files)
                        {
                            codeFile = new SourceCode.Workflow.Authoring.CodeFile();
                            codeFile.OriginalFileName = file.Name;
                            codeFile.Content = GetFileContents(file);
                            collectedCodeFiles.Add(codeFile);
                        }
                    }
                }
            }

            return collectedCodeFiles.ToArray();
        }

        #region IDisposable Members

        /// <summary>
        /// Frees the resources for the object before the garbage collector is run.
        /// </summary>
        ~CodeFileResolver()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Frees the resources used by the object as quickly as possible.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Frees the resources used by this object.
        /// </summary>
        /// <param name="disposing">The disposing is called from the destructor: <see langword="false" />.<br />
        /// The disposing is called from the <see cref="M:IDisposable.Dispose"/> method: <see langword="true" />.</param>
        protected virtual void Dispose(bool disposing)
        {

            // Clears references regardless of the disposing flag; after this, GetCodeFilesFromDisk
            // fails on the null extender, so the resolver must not be used after disposal.
            _codeFileCollectionName = null;

            _extender = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
    }
}
