/*
 * Converts library XML process fields into plain objects, copying schema and XSL text and
 * rendering the initial value as a string.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using System.Collections.Generic;
    using STW = SourceCode.Workflow.Management;

    public class ProcessXMLField
    {
        #region Properties
        public string Category { get; set; }
        public bool Hidden { get; set; }
        public string InitialValue { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public string XSL { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A null InitialValue stays null; otherwise its ToString text is stored. The argument
        /// itself is dereferenced without a check, so it must not be null.
        /// </summary>
        internal static ProcessXMLField Convert(STW.ProcessXMLField value) =>
            new ProcessXMLField
            {
                Hidden = value.Hidden,
                InitialValue = value.InitialValue != null ? value.InitialValue.ToString() : null,
                Name = value.Name,
                Schema = value.Schema,
                XSL = value.XSL,
                Category = value.Category
            };

        internal static IEnumerable<ProcessXMLField> GetEnumerable(IEnumerable<STW.ProcessXMLField> values)
        {
            // Conversion is deferred until the result is enumerated.
            foreach (var c in values.EmptyIfNull()) { yield return Convert(c); }
        }
        #endregion
    }
}
