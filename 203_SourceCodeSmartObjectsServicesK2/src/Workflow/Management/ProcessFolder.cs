/*
 * Copies a library process folder's name and primary flag into a plain object, singly or lazily
 * over a sequence.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;

    public class ProcessFolder
    {
        #region Properties
        public string FolderName { get; set; }
        public bool PrimaryFolder { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The argument is read without a check, so a null element in a sequence passed to
        /// GetEnumerable fails when enumeration reaches it.
        /// </summary>
        internal static ProcessFolder Convert(STW.ProcessFolder value) =>
            new ProcessFolder
            {
                FolderName = value.FolderName,
                PrimaryFolder = value.PrimaryFolder
            };

        internal static IEnumerable<ProcessFolder> GetEnumerable(IEnumerable<STW.ProcessFolder> values)
        {
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }
        #endregion
    }
}
