/*
 * Builds K2Field objects from JSON and derives values from a field's stored properties: a display
 * title, a default value, a .NET type name, a source id and serialized metadata. Every property is
 * kept as a string, so the helpers read properties such as TypeAsString, Title and SchemaXml, and
 * they parse SchemaXml as XML when it is present. CreateK2FieldsFromJson is also the step
 * K2ContentType uses to fill its Fields set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class K2Field : K2Object, IK2Field, IDeepCopyable
    {
        public static IEnumerable<K2Field> CreateK2FieldsFromJson(JObject json)
        {
            IList<K2Field> k2Fields = new List<K2Field>();
            // A __deferred collection yields null rather than an empty list, so callers must
            // guard, as K2ContentType does with ??.
            if (json["__deferred"] != null)
            {
                return null;
            }

            foreach (var result in json["results"].Value<JArray>())
            {
                var k2Field = CreateK2FieldFromJson(result as JObject);
                k2Fields.Add(k2Field);
            }

            return k2Fields;
        }

        private static K2Field CreateK2FieldFromJson(JObject json)
        {
            var field = new K2Field();
            foreach (var property in json)
            {
                switch (property.Key)
                {
                    // The switch has only a default branch, so every property, nested objects
                    // included, is stored as its JSON text.
                    default:
                        field.SetProperty(property.Key, property.Value.ToString());
                        break;
                }
            }

            return field;
        }

        public object DeepCopyObject()
        {
            var deepCopy = new K2Field();
            var enmr = GetEnumerator();
            // The copy stops at the end of the enumerator or at the first null entry, and each
            // value is copied as its ToString result, so non-string values come back as strings.
            while (enmr.MoveNext() && enmr.Current != null)
            {
                var pair = (KeyValuePair<string, object>) enmr.Current;
                var name = pair.Key;
                var value = pair.Value.ToString();
                deepCopy.SetProperty(name, value);
            }

            return deepCopy;
        }

        public static string GetFieldTitle(IK2Field field)
        {
            var title = field.GetProperty<string>("Title");
            string schemaXml;
            if (field.TryGetProperty("SchemaXml", out schemaXml))
            {
                // Descendants includes the root element, so the first AuthoringInfo attribute on
                // any Field element in the schema is used.
                var authoringInfos = XDocument.Parse(field.GetProperty<string>("SchemaXml"))
                                              .Descendants("Field")
                                              .Where(fieldValue => fieldValue.Attributes("AuthoringInfo").Any())
                                              .Select(fieldValue => fieldValue.Attributes("AuthoringInfo").First())
                                              .ToList();

                // For example, Title "Status" with AuthoringInfo "(X)" becomes "Status (X)", while
                // a title already ending in "(Value)" is left alone.
                if (authoringInfos.Any() && !title.EndsWith("(Value)"))
                {
                    title += " " + authoringInfos.First().Value;
                }
            }

            return title;
        }

        public static string GetFieldDefaultValue(IK2Field field)
        {
            // A non-empty DefaultValue wins; otherwise the DefaultFormulaValue child of a root
            // Field element is used, and every other case gives an empty string, never null.
            if (!string.IsNullOrEmpty(field.GetProperty<string>("DefaultValue")))
            {
                return field.GetProperty<string>("DefaultValue");
            }

            string schemaXml;
            if (field.TryGetProperty("SchemaXml", out schemaXml))
            {
                // Element on the document returns the root only when it is named Field.
                var schemaField = XDocument.Parse(field.GetProperty<string>("SchemaXml")).Element("Field");
                if (schemaField == null)
                {
                    return string.Empty;
                }

                var formulaElement = schemaField.Element("DefaultFormulaValue");
                return formulaElement == null ? string.Empty : formulaElement.Value;
            }

            return string.Empty;
        }

        public static string GetPropertyMetadata(IK2Field k2Field)
        {
            // The type name is lower-cased first, so this match ignores case, unlike HasValueField
            // and GetK2SmOType.
            var fieldType = k2Field.GetProperty<string>(SharePointField.TypeAsString).ToLowerInvariant();
            if (fieldType == "user" || fieldType == "usermulti" ||
                fieldType == "taxonomyfieldtype" || fieldType == "taxonomyfieldtypemulti" ||
                fieldType == "lookup" || fieldType == "lookupmulti")
            {
                // Only user, lookup and taxonomy fields, single or multi, get their JSON form as
                // metadata; all others get an empty string.
                return JsonConvert.SerializeObject(k2Field);
            }

            return string.Empty;
        }

        public static string GetK2SmOType(IK2Field k2Field)
        {
            var typeAsString = k2Field.GetProperty<string>(SharePointField.TypeAsString);
            // The match is exact and case-sensitive; any unlisted type, including LookupMulti and
            // UserMulti, falls to System.String.
            switch (typeAsString)
            {
                case "File":
                    return "System.String";
                case "Integer":
                case "Counter":
                    return "System.Int32";
                case "Number":
                    return "System.Double";
                case "Currency":
                    return "System.Decimal";
                case "Text":
                case "Choice":
                case "MultiChoice":
                    return "System.String";
                case "Note":
                    return "System.String";
                case "URL":
                    return "System.String";
                case "DateTime":
                case "PublishingScheduleStartDateFieldType":
                case "PublishingScheduleEndDateFieldType":
                    return "System.DateTime";
                case "Boolean":
                case "Attachments":
                case "Recurrence":
                case "AllDayEvent":
                    return "System.Boolean";
                case "User":
                    return "System.String";
                case "Lookup":
                    // The target column decides the type after upper-casing: LookupField "Id"
                    // becomes "ID" and gives System.Int32, "Modified" gives System.DateTime, and
                    // anything else gives System.String.
                    switch (k2Field.GetProperty<string>(SharePointField.LookupField).ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "MODIFIED":
                            {
                                return "System.DateTime";
                            }
                        case "ID":
                            {
                                return "System.Int32";
                            }
                        default:
                            return "System.String";
                    }
                default:
                    return "System.String";
            }
        }

        public static string GetFieldSourceId(IK2Field field)
        {
            // Stays null, not empty, when there is no SchemaXml or no Field element carries the
            // SourceId attribute; otherwise the first such attribute in document order wins.
            string sourceId = null;
            string schemaXml;
            if (field.TryGetProperty("SchemaXml", out schemaXml))
            {
                var authoringInfos = XDocument.Parse(field.GetProperty<string>("SchemaXml"))
                                              .Descendants("Field")
                                              .Where(fieldValue => fieldValue.Attributes(SharePointField.SourceId).Any())
                                              .Select(fieldValue => fieldValue.Attributes(SharePointField.SourceId).First())
                                              .ToList();

                if (authoringInfos.Any())
                {
                    sourceId = authoringInfos.First().Value;
                }
            }

            return sourceId;
        }

        public static bool HasValueField(IK2Field field)
        {
            var type = field.GetProperty<string>(SharePointField.TypeAsString);
            // These are the same six types as in GetPropertyMetadata, but compared
            // case-sensitively, so "lookup" in lower case returns false here.
            if (type == "TaxonomyFieldType" ||
                type == "TaxonomyFieldTypeMulti" ||
                type == "Lookup" ||
                type == "LookupMulti" ||
                type == "User" ||
                type == "UserMulti")
            {
                return true;
            }

            return false;
        }
    }
}
