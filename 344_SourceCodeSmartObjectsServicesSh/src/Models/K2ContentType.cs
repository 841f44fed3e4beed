/*
 * Builds K2ContentType objects from JSON holding a results array, and classifies content types by
 * the prefix of their Id. CreateK2ContentTypes passes each array entry to CreateNew, which stores
 * every JSON property on the object and hands a nested Fields collection to
 * K2Field.CreateK2FieldsFromJson.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class K2ContentType : K2Object, IK2ContentType
    {
        #region Constuctors

        /// <summary>
        /// Fields is set only here, so it is never null after construction.
        /// </summary>
        public K2ContentType() => Fields = new HashSet<IK2Field>();

        #endregion

        #region Properties

        [JsonProperty]
        public HashSet<IK2Field> Fields { get; private set; }

        #endregion

        #region Public + Internal Methods

        /// <summary>
        /// Returns null, not an empty list, when the payload has a __deferred marker instead of
        /// inlined results; otherwise it builds one object per results entry, in array order.
        /// </summary>
        public static IList<K2ContentType> CreateK2ContentTypes(JObject json)
        {
            var results = new List<K2ContentType>();

            if (json["__deferred"] != null)
            {
                return null;
            }

            foreach (var result in json["results"].Value<JArray>())
            {
                results.Add(CreateNew(result as JObject));
            }

            return results;
        }

        public static bool IsLibrarySpecificContentType(IK2ContentType contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            var idP = contentType.GetProperty<string>(SharePointContentType.Id);
            // An Id starting 0x0120D520 passes unless it continues with A8; one starting
            // 0x0120D520A808 passes anyway through the last clause.
            return (idP.StartsWith("0x0120D520", StringComparison.OrdinalIgnoreCase) &&
                    !idP.StartsWith("0x0120D520A8", StringComparison.OrdinalIgnoreCase)) ||
                   idP.StartsWith("0x0120D520A808", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDocumentSetContentType(IK2ContentType contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            var idP = contentType.GetProperty<string>(SharePointContentType.Id);
            // Unlike the check above, every Id under 0x0120D520A8 fails here, including
            // 0x0120D520A808.
            return idP.StartsWith("0x0120D520", StringComparison.OrdinalIgnoreCase) &&
                   !idP.StartsWith("0x0120D520A808", StringComparison.OrdinalIgnoreCase) &&
                   !idP.StartsWith("0x0120D520A8", StringComparison.OrdinalIgnoreCase);
        }

        private static K2ContentType CreateNew(JObject json)
        {
            var k2ContentType = new K2ContentType();
            foreach (var property in json)
            {
                switch (property.Key)
                {
                    case "Id":
                        // Only the nested StringValue is kept, so Id is stored as a plain string
                        // for the checks above.
                        var id = property.Value["StringValue"].Value<string>();
                        k2ContentType.SetProperty(property.Key, id);
                        break;
                    case "Fields":
                        // A deferred Fields collection makes CreateK2FieldsFromJson return null,
                        // which adds no fields.
                        foreach (var field in K2Field.CreateK2FieldsFromJson(property.Value as JObject) ?? new List<K2Field>())
                        {
                            k2ContentType.Fields.Add(field);
                        }
                        break;
                    default:
                        // Stored as JSON text: a string value loses its quotes, and objects and
                        // arrays become JSON strings.
                        k2ContentType.SetProperty(property.Key, property.Value.ToString());
                        break;
                }
            }

            return k2ContentType;
        }

        #endregion
    }
}
