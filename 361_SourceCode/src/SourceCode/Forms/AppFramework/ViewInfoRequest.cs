/*
 * Holds the view id, instance id and control XML of a request for a view, and fills them from a
 * JSON object while logging each value at debug level as it is read.
 */
using System;
using SourceCode.Forms.Utilities;
using SourceCode.Json;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Represents a request to retrieve a new View based on a set of ViewInfoRequestControl
    /// </summary>
    internal class ViewInfoRequest
    {
        internal Guid ViewId { get; set; }

        internal Guid InstanceId { get; set; }

        internal string ControlXml { get; set; }

        /// <summary>
        /// Expects the reader at the start of an object. Property names match ignoring case, so
        /// "viewId" and "VIEWID" are the same. Ids must be GUID strings, or Guid.Parse throws
        /// FormatException. Properties absent from the object keep their defaults, such as
        /// Guid.Empty and null.
        /// </summary>
        internal void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            reader.ReadStartObject();
            while (reader.JsonType != JsonReaderTypes.EndObject)
            {
                var name = reader.ReadName();
                switch (name.ToUpperInvariant())
                {
                    case "VIEWID":
                        ViewId = Guid.Parse(reader.ReadString());
                        Logging.Instance.WriteToLog(LoggingCategoryType.Loading, nameof(ViewInfoRequest), nameof(ReadJson), $"{nameof(ViewId)}={ViewId}", LogType.Debug);
                        break;
                    case "INSTANCEID":
                        InstanceId = Guid.Parse(reader.ReadString());
                        Logging.Instance.WriteToLog(LoggingCategoryType.Loading, nameof(ViewInfoRequest), nameof(ReadJson), $"{nameof(InstanceId)}={InstanceId}", LogType.Debug);
                        break;
                    case "CONTROLXML":
                        ControlXml = reader.ReadString();
                        Logging.Instance.WriteToLog(LoggingCategoryType.Loading, nameof(ViewInfoRequest), nameof(ReadJson), $"{nameof(ControlXml)}={ControlXml}", LogType.Debug);
                        break;
                }
            }
            reader.ReadEndObject();
        }
    }
}
