/*
 * Exposes a client EventInstance through IEventInstance. Json.NET attributes set camelCase names
 * and a fixed order from description to startDate. Reads forward to the client object, and
 * ExpectedDuration and Priority also write through to it.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using SMO = SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class EventInstanceWrapper : IEventInstance
    {
        /// <summary>
        /// Ignored by Json.NET, so the client object itself is never serialized, only the
        /// properties below.
        /// </summary>
        [JsonIgnore]
        public SMO.EventInstance EventInstance { get; set; }

        /// <summary>
        /// Unlike the other wrappers there is no parameterless constructor, so every instance gets
        /// the event passed here, which may still be null.
        /// </summary>
        public EventInstanceWrapper(SMO.EventInstance evt)
        {
            EventInstance = evt;
        }

        /// <summary>
        /// Order values 1 to 7 put the properties into the JSON in the order they are declared.
        /// </summary>
        [JsonProperty(PropertyName = "description", Order = 1)]
        public string Description
        {
            get
            {
                return EventInstance.Description;
            }
        }

        [JsonProperty(PropertyName = "expectedDuration", Order = 2)]
        public int ExpectedDuration
        {
            get
            {
                return EventInstance.ExpectedDuration;
            }
            set
            {
                EventInstance.ExpectedDuration = value;
            }
        }

        [JsonProperty(PropertyName = "id", Order = 3)]
        public int ID
        {
            get
            {
                return EventInstance.ID;
            }
        }

        [JsonProperty(PropertyName = "metadata", Order = 4)]
        public string MetaData
        {
            get
            {
                return EventInstance.MetaData;
            }
        }

        [JsonProperty(PropertyName = "name", Order = 5)]
        public string Name
        {
            get
            {
                return EventInstance.Name;
            }
        }

        [JsonProperty(PropertyName = "priority", Order = 6)]
        public int Priority
        {
            get
            {
                return EventInstance.Priority;
            }
            set
            {
                EventInstance.Priority = value;
            }
        }

        [JsonProperty(PropertyName = "startDate", Order = 7)]
        public DateTime StartDate
        {
            get
            {
                return EventInstance.StartDate;
            }
        }
    }
}
