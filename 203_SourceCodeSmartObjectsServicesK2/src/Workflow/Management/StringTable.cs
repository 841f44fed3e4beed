/*
 * Converts library string tables, including their entries, into plain objects.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using STW = SourceCode.Workflow.Management;
    using System.Collections.Generic;
    using System.Linq;

    public class StringTable
    {
        #region Properties
        public int Count { get; set; }
        public string PrimaryFolder { get; set; }
        public StringTableEntry[] StringTableEntries { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Count is copied from the library table, not recomputed from the entries. The table is
        /// enumerated with each element cast to StringTableEntry, and ToArray materialises the
        /// converted entries, so entry conversion happens at once rather than lazily.
        /// </summary>
        internal static StringTable Convert(STW.StringTable table) =>
            new StringTable
            {
                Count = table.Count,
                PrimaryFolder = table.PrimaryFolder,
                StringTableEntries = StringTableEntry.GetEnumerable(table.Cast<STW.StringTableEntry>()).ToArray()
            };

        internal static IEnumerable<StringTable> GetEnumerable(IEnumerable<STW.StringTable> tables)
        {
            foreach (var table in tables) { yield return Convert(table); }
        }
        #endregion
    }
}
