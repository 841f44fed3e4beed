/*
 * Holds an installation log both as text and in compressed form, and picks out the lines marked as
 * errors or warnings. It can be built from compressed bytes, which ZipString unzips, or from a
 * file path, whose text is read and then compressed. Both of these constructors then call Parse,
 * the only place where Errors and Warnings are set. ToString returns the text, and ToByteArray and
 * ToBase64 return the compressed bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Install.IO;

namespace SourceCode.Install.System
{
    [Serializable]
    public class InstallLog
    {
        private readonly string _unzippedString;
        public InstallLog()
        { }

        public InstallLog(byte[] zippedLogContents)
        {
            // No file backs this log, so FileName holds the literal text zip.
            FileName = "zip";
            _unzippedString = ZipString.Unzip(zippedLogContents);
            ZippedLogContents = zippedLogContents;
            Parse();
        }

        public InstallLog(string path)
        {
            FileName = path;
            _unzippedString = File.ReadAllText(path);
            ZippedLogContents = ZipString.Zip(_unzippedString);
            Parse();
        }

        public string FileName { get; set; }

        private List<string> Errors { get; set; }
        private List<string> Warnings { get; set; }
        private string ZippedBase64 => Convert.ToBase64String(ZippedLogContents);
        private byte[] ZippedLogContents { get; }
        public int ErrorCount => Errors.Count;
        public int WarningCount => Warnings.Count;

        public List<string> GetErrors()
        {
            return Errors;
        }

        public List<string> GetWarnings()
        {
            return Warnings;
        }


        public string ToBase64()
        {
            return ZippedBase64;
        }

        public byte[] ToByteArray()
        {
            return ZippedLogContents;
        }

        public override string ToString()
        {
            return _unzippedString;
        }

        private void Parse()
        {
            Errors = new List<string>();
            Warnings = new List<string>();
            // Splitting on \n and then trimming each piece also removes the \r of Windows line
            // endings.
            foreach (var line in _unzippedString.Split('\n'))
            {
                var l = line.Trim();
                // Replace removes every copy of the marker but keeps the text around it, so "10:02
                // Logged Error: Disk full" is stored as "10:02 Disk full". The two checks are
                // separate, so a line holding both markers is added to both lists.
                if (l.Contains("Logged Error: "))
                {
                    Errors.Add(l.Replace("Logged Error: ", string.Empty));
                }

                if (l.Contains("Logged Warning: "))
                {
                    Warnings.Add(l.Replace("Logged Warning: ", string.Empty));
                }
            }
        }
    }
}
