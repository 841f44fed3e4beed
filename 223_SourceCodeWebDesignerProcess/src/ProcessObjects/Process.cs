/*
 * Mutable implementation of IProcess. It also adds DateModified and ModifiedBy, which the
 * interface does not declare. Version is not stored on its own; it is computed from MajorNo and
 * MinorNo and parsed back into them.
 */
using SourceCode.WebDesigner.Process.ProcessObjects.Interfaces;
using System;

namespace SourceCode.WebDesigner.Process.ProcessObjects
{
    public class Process : IProcess
    {
        public string Owner { get; set; }
        public string ProcessName { get; set; }
        public DateTime? SaveDate { get; set; }
        public DateTime? DateModified { get; set; }
        public string ModifiedBy { get; set; }
        public int? ProcessId { get; set; }
        public int? DesignerVersion { get; set; }
        public int? Status { get; set; }
        public string ProcessJson { get; set; }
        public string JsonId { get; set; }
        public int? Limit { get; set; }
        public bool isSmartActionsEnabled { get; set; }
        public byte[] Kprx { get; set; }
        public string LockedBy { get; set; }
        public Guid ClientIdentifier { get; set; }
        public int MajorNo { get; set; }
        public int MinorNo { get; set; }
        /// <summary>
        /// The getter always formats as "Major.Minor", so an untouched instance reads "0.0". The
        /// setter only acts on exactly two dot-separated parts: "2.5" sets 2 and 5. "7", "1.2.3",
        /// null and empty are ignored, leaving the numbers as they were.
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
                    if(versions.Length == 2)
                    {
                        // int.Parse throws FormatException on non-numeric text. If only the minor
                        // part is bad, as in "3.x", MajorNo has already become 3 when the
                        // exception is thrown.
                        MajorNo = int.Parse(versions[0]);
                        MinorNo = int.Parse(versions[1]);
                    }
                }
            }
        }


        /// <summary>
        /// All arguments are optional. Properties not passed in keep their defaults: null, 0, false
        /// or Guid.Empty.
        /// </summary>
        public Process(string processName = null, DateTime? saveDate = null, int? processId = null)
        {
            ProcessName = processName;
            SaveDate = saveDate;
            ProcessId = processId;
        }
    }
}
