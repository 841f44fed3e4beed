/*
 * Serializable holders for the names that Database gathers, plus Log, which reads a log file,
 * keeps a compressed copy of its text through ZipString.Zip and counts error and warning markers.
 * Only Log does any work. The others are property bags, and Database does not set Content on Index
 * or StoredProc.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using SourceCode.Install.IO;

namespace SourceCode.Install.System
{
    [Serializable]
    public class Index
    {
        public Index()
        {
        }

        public string Name
        {
            get; set;
        }

        public string Content
        {
            get; set;
        }
    }

    [Serializable]
    public class StoredProc
    {
        public StoredProc()
        {
        }

        public string Name
        {
            get; set;
        }

        public string Content
        {
            get; set;
        }
    }

    [Serializable]
    public class Table
    {
        public Table()
        {
        }

        public string Name
        {
            get; set;
        }

        public int Rows
        {
            get;
            set;
        }
    }

    [Serializable]
    public class Log
    {
        public Log()
        {
        }

        public string FileName
        {
            get; set;
        }

        public int Errors
        {
            get;
            set;
        }

        public int Warnings
        {
            get;
            set;
        }

        public byte[] ZippedLogContents
        {
            get;
            set;
        }

        public Log(string path)
        {
            FileName = path;
            // The whole file is read into memory once, and that text is used both for zipping and
            // for counting.
            string fileContent = File.ReadAllText(path);
            ZippedLogContents = ZipString.Zip(fileContent);
            // Each count is one less than the number of marker occurrences, so a file with three
            // "Logged Error" lines gives 2, and a file with none gives -1.
            Errors = Regex.Matches(fileContent, "Logged Error").Count - 1;
            Warnings = Regex.Matches(fileContent, "Logged Warning").Count - 1;
        }
    }
}
