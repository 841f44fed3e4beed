/*
 * Carries process-related state between runtime requests and serializes part of it to a single
 * JSON object. ConditionSerialNumber and ConditionProcess are not written by ToJson.
 */
using System;
using System.Text;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.Json;
using SourceModel = SourceCode.Forms.Runtime.Server.Model.SourceModel;

namespace SourceCode.Forms.Runtime.Server
{
    internal class RuntimeServerProcessData
    {
        internal SourceModel ConditionSerialNumber { get; set; }
        internal BrokerProcess ConditionProcess { get; set; }
        internal BrokerProcess BrokerProcess { get; set; }
        internal Guid PreviousActionGuid;
        internal string ActionsControlID;

        internal RuntimeServerProcessData()
        {
        }

        internal string ToJson()
        {
            var stringBuilder = new StringBuilder();
            // Null settings are passed explicitly as JsonWriterSettings, which selects the
            // constructor overload.
            using (var jsonWriter = new JsonWriter(stringBuilder, (JsonWriterSettings)null))
            {
                jsonWriter.WriteStartObject();
                {
                    // An empty GUID means no previous action, and the member is left out instead
                    // of written as all zeros.
                    if (PreviousActionGuid != Guid.Empty)
                    {
                        jsonWriter.WriteNameValue("PreviousActionID", PreviousActionGuid.ToString());
                    }

                    // A null or empty ID is omitted, so the object may end up with no members at
                    // all.
                    if (!string.IsNullOrEmpty(ActionsControlID))
                    {
                        jsonWriter.WriteNameValue("ActionsControlID", ActionsControlID);
                    }

                    // Called between the start and end of the object, so whatever BrokerProcess
                    // writes lands inside the same JSON object as the two members above.
                    if (BrokerProcess != null)
                    {
                        BrokerProcess.WriteJson(jsonWriter);
                    }
                }
                jsonWriter.WriteEndObject();
            }
            return stringBuilder.ToString();
        }
    }
}
