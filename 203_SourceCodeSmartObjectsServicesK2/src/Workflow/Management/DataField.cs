/*
 * Flattens the workflow API's process data fields and XML fields into one name, type and value
 * shape. Type records the origin, "Data" or "XML", using the constants below. JSON handling is
 * delegated to DataFieldJsonConverter.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using Newtonsoft.Json;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System.Collections.Generic;

    [JsonConverter(typeof(DataFieldJsonConverter))]
    public class DataField
    {
        #region Fields
        /// <summary>
        /// Values stored in Type to show which API field kind a DataField came from.
        /// </summary>
        public const string ProcessDataField = "Data";
        public const string ProcessXMLField = "XML";
        #endregion Fields

        #region Properties
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        #endregion Properties

        internal static DataField Convert(SourceCode.Workflow.Management.ProcessDataField value)
        {
            var returnValue = new DataField
            {
                Name = value.Name,
                Type = ProcessDataField
            };

            // Value is the ToString text of the initial value. A null initial value leaves Value
            // null rather than empty.
            if (value.InitialValue != null)
            {
                returnValue.Value = value.InitialValue.ToString();
            }

            return returnValue;
        }

        internal static DataField Convert(SourceCode.Workflow.Management.ProcessXMLField value)
        {
            var returnValue = new DataField
            {
                Name = value.Name,
                Type = ProcessXMLField
            };

            if (value.InitialValue != null)
            {
                returnValue.Value = value.InitialValue.ToString();
            }

            return returnValue;
        }

        /// <summary>
        /// Converts lazily. There is one overload per API field kind, and each tags its items with
        /// the matching Type.
        /// </summary>
        internal static IEnumerable<DataField> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.ProcessDataField> values)
        {
            foreach (SourceCode.Workflow.Management.ProcessDataField item in values.EmptyIfNull())
            {
                yield return DataField.Convert(item);
            }
        }

        internal static IEnumerable<DataField> GetEnumerable(IEnumerable<SourceCode.Workflow.Management.ProcessXMLField> values)
        {
            foreach (SourceCode.Workflow.Management.ProcessXMLField item in values.EmptyIfNull())
            {
                yield return DataField.Convert(item);
            }
        }
    }
}
