/*
 * Converts library process data fields into plain objects whose type and initial value are exposed
 * as strings.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System.Collections.Generic;
    using STC = SourceCode.Workflow.Client;
    using STW = SourceCode.Workflow.Management;

    public class ProcessDataField
    {
        #region Properties
        public string Category { get; set; }
        public bool Hidden { get; set; }
        public string InitialValue { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        #endregion

        #region Methods
        internal static ProcessDataField Convert(STW.ProcessDataField value)
        {
            // Casting to the client DataType enum makes ToString give the member name; a number
            // with no named member comes out as its digits instead.
            STC.DataType type = (STC.DataType)value.Type;

            // A null InitialValue stays null; any other value becomes its ToString text.
            return new ProcessDataField
            {
                Hidden = value.Hidden,
                InitialValue = value.InitialValue != null ? value.InitialValue.ToString() : null,
                Name = value.Name,
                Type = type.ToString(),
                Category = value.Category
            };
        }

        internal static IEnumerable<ProcessDataField> GetEnumerable(IEnumerable<STW.ProcessDataField> values)
        {
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }
        #endregion
    }
}
