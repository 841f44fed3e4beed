/*
 * Holds the set of event Guids read from a JSON array of Guid strings and answers membership tests
 * through Contains; duplicates in the array collapse to one entry.
 */
using System;
using System.Collections.Generic;
using SourceCode.Json;

namespace SourceCode.Forms.Utilities
{
    internal class EventLookup
    {
        internal HashSet<Guid> EventIds { get { return this._eventIds; } }
        private HashSet<Guid> _eventIds = new HashSet<Guid>();

        public bool Contains(Guid test)
        {
            return _eventIds.Contains(test);
        }

        public void FromJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            using (JsonReader reader = new JsonReader(json))
            {
                this.ReadJson(reader);
            }
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.Read())
            {
                reader.ReadStartArray();

                // The loop ends only when the reader reaches EndArray, so each ReadString call
                // must move past one element; a string that is not a valid Guid makes the Guid
                // constructor throw FormatException.
                while (reader.JsonType != JsonReaderTypes.EndArray)
                {
                    this._eventIds.Add(new Guid(reader.ReadString()));
                }

                reader.ReadEndArray();
            }
        }
    }
}
