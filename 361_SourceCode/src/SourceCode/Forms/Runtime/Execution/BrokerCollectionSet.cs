/*
 * Holds a list of broker object collections and moves it between XML, JSON and copies. XML enters
 * only through FromXml, which opens a reader over the string and hands it to ReadXml; JSON enters
 * through the reader constructor. Writing goes through WriteJson, and ToJson wraps that call to
 * return a string. BrokerObjectCollection reads and writes each element itself, so this class only
 * frames the list around them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
    internal class BrokerCollectionSet : System.Collections.ObjectModel.Collection<BrokerObjectCollection>
    {
        internal BrokerCollectionSet()
        {
        }

        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, which is why Clone
        /// passes in a freshly built list.
        /// </summary>
        internal BrokerCollectionSet(IList<BrokerObjectCollection> list)
            : base(list)
        {
        }

        internal BrokerCollectionSet(JsonReader reader)
        {
            ReadJson(reader);
        }

        private void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // ReadToFollowing moves forward through the whole remaining document, nested or not,
            // so every later collection element is picked up in document order; for example, two
            // collection elements give Count 2.
            while (reader.ReadToFollowing("collection"))
            {
                var collection = new BrokerObjectCollection(reader);
                Add(collection);
            }
        }

        private void ReadJson(JsonReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            //[
            reader.ReadStartArray();

            //{"collection":{...}}
            while (reader.JsonType != JsonReaderTypes.EndArray)
            {
                //{
                reader.ReadStartObject();
                while (reader.JsonType != JsonReaderTypes.EndObject)
                {
                    // Each array item is an object such as {"collection":{...}}; members with any
                    // other name are skipped whole, so unknown data does not stop the read.
                    if (reader.ReadName().Equals("collection"))
                    {
                        var collection = new BrokerObjectCollection(reader);
                        Add(collection);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                //}
                reader.ReadEndObject();
            }

            //]
            reader.ReadEndArray();
        }

        internal string ToJson()
        {
            var sb = new StringBuilder();
            using (var writer = new JsonWriter(sb))
            {
                WriteJson(writer);
            }

            return sb.ToString();
        }

        internal void WriteJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Writes {"c":[{"collection":...},...]}, and an empty set still writes {"c":[]}.
            writer.WriteStartObject();
            {
                writer.WriteName("c");
                writer.WriteStartArray();

                foreach (var collection in this)
                {
                    writer.WriteStartObject();
                    writer.WriteName("collection");
                    collection.WriteJson(writer);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }

        internal void FromXml(string xml)
        {
            // Null and empty strings are both rejected before any reader is created.
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentOutOfRangeException("xml");

            using (var reader = XmlHelper.CreateXmlReader(xml))
            {
                ReadXml(reader);
            }
        }

        internal BrokerCollectionSet Clone()
        {
            var list = new List<BrokerObjectCollection>(Count);
            foreach (var item in this)
            {
                list.Add(item.Clone());
            }
            return new BrokerCollectionSet(list);
        }
    }
}
