/*
 * Captures per-file metadata of an installation and compares two such captures by full path.
 * FileData records name, size, creation time, DLL version and architecture, plus the packed text
 * of config-like files. FileDiffirenceReport lists the metadata fields that differ for one path.
 * FileReport runs two passes over dictionaries keyed by full path, sharing a processed list so
 * that paths present on both sides are compared only once.
 */
using SourceCode.Install.IO;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SourceCode.Install.System
{
    [Serializable]
    public class FileData
    {
        public FileData()
        { }

        public FileData(string path, string installDir)
        {
            Name = Path.GetFileName(path);
            FullPath = path;
            Extension = Path.GetExtension(path);

            // Version and architecture are read only for .dll files, checked without regard to
            // case. If either call throws, a console line is written and the fields keep whatever
            // was set before the throw. That may be a null Version and an Arc of None.
            if (Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    Version = FileVersionInfo.GetVersionInfo(path).FileVersion;
                    Arc = AssemblyName.GetAssemblyName(path).ProcessorArchitecture;
                }
                catch (Exception)
                {
                    Console.WriteLine($"Skipped arc: {path}");
                }
            }

            // The text of .config, .xml and .setting files is kept through ZipString.Zip;
            // FileDiffirenceReport does not compare it.
            if (Extension.Equals(".config", StringComparison.InvariantCultureIgnoreCase) || Extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase) || Extension.Equals(".setting", StringComparison.InvariantCultureIgnoreCase))
            {
                FileContent = ZipString.Zip(File.ReadAllText(path));
            }

            var fileInfo = new FileInfo(path);
            // installDir is removed as plain, case-sensitive text and the surrounding backslashes
            // are trimmed. For example, path "C:\App\bin\a.dll" with installDir "C:\App" gives
            // "bin\a.dll".
            RelativePath = FullPath.Replace(installDir, string.Empty).Trim('\\');

            Size = fileInfo.Length;
            CreationDate = fileInfo.CreationTime;
        }

        public string Name { get; set; }
        public string FullPath { get; set; }
        public string RelativePath { get; set; }
        public string Extension { get; set; }
        public string Version { get; set; }
        public ProcessorArchitecture Arc { get; set; }
        public double Size { get; set; }
        public DateTime CreationDate { get; set; }

        public byte[] FileContent { get; set; }
    }

    [Serializable]
    public class FileDiffirenceReport
    {
        public List<string> MismatchedFields { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Compares creation time, architecture, size and version, and returns null when all four
        /// match so that callers add only real differences. FilePath is taken from file1.
        /// </summary>
        public static FileDiffirenceReport Compare(FileData file1, FileData file2)
        {
            FileDiffirenceReport fdr = new FileDiffirenceReport
            {
                MismatchedFields = new List<string>(),
                FilePath = file1.FullPath
            };

            if (file1.CreationDate != file2.CreationDate)
            {
                fdr.MismatchedFields.Add($"CreationDate does not match: {file1.CreationDate} != {file2.CreationDate}");
            }
            if (file1.Arc != file2.Arc)
            {
                fdr.MismatchedFields.Add($"Architecture does not match: {file1.Arc} != {file2.Arc}");
            }
            if (file1.Size != file2.Size)
            {
                fdr.MismatchedFields.Add($"Size does not match: {file1.Size} != {file2.Size}");
            }
            if (file1.Version != file2.Version)
            {
                fdr.MismatchedFields.Add($"Version does not match: {file1.Version} != {file2.Version}");
            }
            return fdr.MismatchedFields.Count == 0 ? null : fdr;
        }
    }

    [Serializable]
    public class FileReport
    {
        /// <summary>
        /// Both lists become dictionaries keyed by FullPath. A duplicate path within one list makes
        /// ToDictionary throw, and the same file on two machines matches only if it is installed
        /// under an identical path.
        /// </summary>
        public FileReport(List<FileData> leftData, List<FileData> rightData)
        {
            FilesOnlyInLeft = new List<FileData>();
            FilesOnlyInRight = new List<FileData>();
            FilesThatAreDiffirent = new List<FileDiffirenceReport>();

            List<string> processedFiles = new List<string>();
            Dictionary<string, FileData> lFiles = leftData.ToDictionary(f => f.FullPath, f => f);
            Dictionary<string, FileData> rFiles = rightData.ToDictionary(f => f.FullPath, f => f);

            // Order matters here. The left pass records differences and marks shared paths in
            // processedFiles, so the right pass skips them and adds only files found on the right
            // alone.
            Compare(lFiles, rFiles, processedFiles, FilesOnlyInLeft);
            Compare(rFiles, lFiles, processedFiles, FilesOnlyInRight);
        }

        public FileReport()
        { }

        public List<FileData> FilesOnlyInLeft { get; set; }
        public List<FileData> FilesOnlyInRight { get; set; }

        public List<FileDiffirenceReport> FilesThatAreDiffirent { get; set; }

        private void Compare(Dictionary<string, FileData> source, Dictionary<string, FileData> target, List<string> processedFiles, List<FileData> missingList)
        {
            int iter = 0;
            foreach (var file in source)
            {
                // Some paths are skipped in both passes: those under certain fixed folders or the
                // backup content folders, and .bak, .log, .sql and .css files. Keys are lowercased
                // first so these checks ignore case.
                if (file.Key.ToLower().StartsWith(@"c:\k2\logs\") || file.Key.ToLower().StartsWith($@"c:\k2\archive\") || file.Key.ToLower().StartsWith("c:\\k2\\setup\\") || file.Key.ToLower().StartsWith("c:\\k2\\scripts\\") || file.Key.ToLower().StartsWith($@"CALRELIO belbera\CALRELIO smartforms Control Pack Setup".ToLower())
                    || file.Key.ToLower().Contains("\\k2 smartforms runtime\\content\\backup\\")
                    || file.Key.ToLower().Contains("\\k2 smartforms designer\\content\\backup\\")
                    || file.Key.ToLower().EndsWith(".bak")
                    || file.Key.ToLower().EndsWith(".log")
                    || file.Key.ToLower().EndsWith(".sql")
                    || file.Key.ToLower().EndsWith(".css")
                    || processedFiles.Contains(file.Key))
                    continue;

                if (!target.ContainsKey(file.Key))
                {
                    missingList.Add(file.Value);
                }
                else
                {
                    var diff = FileDiffirenceReport.Compare(file.Value, target[file.Key]);
                    if (diff != null)
                    {
                        FilesThatAreDiffirent.Add(diff);
                    }
                    processedFiles.Add(file.Key);
                }
                iter += 1;
            }
        }
    }
}
