/*
 * Plain settable implementation of IProcessInfo used for process summaries and, through
 * ProcessHistoryInfo, for history entries. Its Version behaves exactly like Process.Version.
 */
using SourceCode.WebDesigner.Process.ProcessObjects.Interfaces;
using System;

namespace SourceCode.WebDesigner.Process.ProcessObjects
{
    public class ProcessInfo : IProcessInfo
    {
        public string categoryName { get; set; }
        public string projectPrefix { get; set; }
        public string FullName { get; set; }
        public int ProcessId { get; set; }
        public DateTime DateModified { get; set; }
        public string Owner { get; set; }
        public string CheckedOutBy { get; set; }
        public Guid JsonId { get; set; }
        public Guid ClientIdentifier { get; set; }
        public int DesignerVersion { get; set; }
        public string Json { get; set; }
        public string LastModifiedBy { get; set; }
        public int MajorNo { get; set; }
        public int MinorNo { get; set; }
        /// <summary>
        /// Computed from MajorNo and MinorNo rather than stored, so setting either number changes
        /// what Version returns. For example, MajorNo 4 and MinorNo 0 read "4.0". Assigning "4.1"
        /// sets both numbers. Any value without exactly one dot, as well as null or empty, is
        /// ignored.
        /// </summary>
        public string Version
        {
            get { return $"{MajorNo}.{MinorNo}"; }
            set
            {
                string versionString = value;
                if (!string.IsNullOrEmpty(versionString))
                {
                    string[] versions = versionString.Split('.');
                    if (versions.Length == 2)
                    {
                        // A non-numeric part makes int.Parse throw FormatException. MajorNo may
                        // already be updated if only the second part fails.
                        MajorNo = int.Parse(versions[0]);
                        MinorNo = int.Parse(versions[1]);
                    }
                }
            }
        }
        public int CategoryId { get; set; }
        public string CategoryFullPath { get; set; }
    }
}
