/*
 * Copies a library string table entry's name and value into a plain object, singly or over a
 * sequence.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using STW = SourceCode.Workflow.Management;
    using System.Collections.Generic;

    public class StringTableEntry
    {
        #region Properties
        public string Name { get; set; }
        public string Value { get; set; }
        #endregion

        #region Methods
        internal static StringTableEntry Convert(STW.StringTableEntry entry) =>
            new StringTableEntry
            {
                Name = entry.Name,
                Value = entry.Value
            };

        internal static IEnumerable<StringTableEntry> GetEnumerable(IEnumerable<STW.StringTableEntry> values)
        {
            // StringTable.Convert drives this with ToArray, so on that path all entries are
            // converted at once despite the yield.
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }
        #endregion
    }
}
