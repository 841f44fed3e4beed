/*
 * Reads a JSON object with optional nodes and links arrays into a JsonProcessData, turning each
 * element into a ViewflowArtefact tree. ReadJson loads the object, ConvertList walks each array,
 * and Convert builds one artefact and recurses into its children through ConvertList. Writing is
 * switched off, so the converter is read-only.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public class ViewflowConverter : JsonConverter
    {
        /// <summary>
        /// One instance is kept per converter, so every ReadJson call fills and returns the same
        /// object, replacing its previous Links and Nodes.
        /// </summary>
        JsonProcessData result = new JsonProcessData();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }

        /// <summary>
        /// A missing systemName leaves Name null, and an internalId that does not parse as an
        /// integer, such as "x1", leaves InternalId at 0.
        /// </summary>
        private IViewflowArtefact Convert(JToken item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }
            if (item.Type != JTokenType.Object) { throw new ArgumentOutOfRangeException("Type"); }

            ViewflowArtefact art = new ViewflowArtefact();

            if (item["systemName"] != null) { art.Name = item["systemName"].ToString(); }

            int id = 0;
            if (item["internalId"] != null)
            {
                int.TryParse(item["internalId"].ToString(), out id);
                art.InternalId = id;
            }

            if (item["children"] != null) { ConvertList(art.Children, item["children"]); }

            return art;
        }

        /// <summary>
        /// Each element must be a JSON object, otherwise Convert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ConvertList(List<IViewflowArtefact> collection, IEnumerable<JToken> items)
        {
            foreach (var item in items)
            {
                collection.Add(Convert(item));
            }
        }

        /// <summary>
        /// Anything other than a starting object, such as a JSON null, yields null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.TokenType == JsonToken.StartObject)
            {
                JObject jObject = JObject.Load(reader);

                List<IViewflowArtefact> nodes = new List<IViewflowArtefact>();
                List<IViewflowArtefact> links = new List<IViewflowArtefact>();
                if (jObject["nodes"] != null) { ConvertList(nodes, jObject["nodes"]); }
                if (jObject["links"] != null) { ConvertList(links, jObject["links"]); }

                result.Links = links;
                result.Nodes = nodes;

                return result;
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(JsonProcessData))
            {
                return true;
            }
            return false;
        }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return false; } }
    }
}
