/*
 * Holds the descriptive strings for a SmartObject method or property and converts them to and from
 * one delimited text form. ToString writes an optional '~'-separated template prefix followed by
 * eight '|'-separated fields, and FromString parses that same layout back. A value that
 * round-trips must keep '~' and '|' out of every field, since FromString relies on exact piece
 * counts.
 */
using System;
using System.Text;

namespace SourceCode.Runtime.Services.WebDesigner
{
    public class SmartObjectDataObject
    {
        public SmartObjectDataObject()
        {
        }

        public string PluginType { get; set; }
        public string Title { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Displayname { get; set; }
        public string MethodName { get; set; }
        public string MethodDisplayName { get; set; }
        public string PropertyDotNetType { get; set; }
        public string TemplatePropertyDotNetType { get; set; }
        public string PropertyType { get; set; }
        public string TemplatePropertyType { get; set; }
        public string MethodType { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // The four template fields are written only if at least one is non-empty, e.g.
            // "tdt~plug~tpt~title~" before the main part; otherwise the string starts directly
            // with Guid.
            if (!string.IsNullOrEmpty(PluginType) ||
                !string.IsNullOrEmpty(Title) ||
                !string.IsNullOrEmpty(TemplatePropertyDotNetType) ||
                !string.IsNullOrEmpty(TemplatePropertyType))
            {
                sb.Append(TemplatePropertyDotNetType);
                sb.Append("~");
                sb.Append(PluginType);
                sb.Append("~");
                sb.Append(TemplatePropertyType);
                sb.Append("~");
                sb.Append(Title);
                sb.Append("~");
            }
            // The eight main fields always follow, e.g. "g|n|d|m|md|pdt|pt|mt"; a null property
            // appends nothing, so it reads back as an empty string.
            sb.Append(Guid);
            sb.Append("|");
            sb.Append(Name);
            sb.Append("|");
            sb.Append(Displayname);
            sb.Append("|");
            sb.Append(MethodName);
            sb.Append("|");
            sb.Append(MethodDisplayName);
            sb.Append("|");
            sb.Append(PropertyDotNetType);
            sb.Append("|");
            sb.Append(PropertyType);
            sb.Append("|");
            sb.Append(MethodType);

            return sb.ToString();
        }

        /// <summary>
        /// Reverses ToString: null or empty input throws, text that fails to split into the
        /// expected pieces yields null, and a match yields a populated object.
        /// </summary>
        public static SmartObjectDataObject FromString(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("data");
            }

            // Text with neither delimiter cannot be a serialized object and falls through to the
            // null return.
            if (data.Contains("~") || data.Contains("|"))
            {
                var so = new SmartObjectDataObject();
                string[] temp = data.Split('~');
                // Exactly five '~' pieces means the template prefix is present; the fifth piece
                // carries the '|'-separated main fields.
                if (temp.Length == 5)
                {
                    so.TemplatePropertyDotNetType = temp[0];
                    so.PluginType = temp[1];
                    so.TemplatePropertyType = temp[2];
                    so.Title = temp[3];
                    temp = temp[4].Split('|');
                }
                else
                {
                    // Any other '~' count is treated as having no prefix, so the whole string is
                    // split on '|' and any '~' stays inside a field.
                    temp = data.Split('|');
                }
                // Only exactly eight pieces are accepted; for example "g|n|d|m|md|pdt|pt" has
                // seven and gives null.
                if (temp.Length == 8)
                {
                    so.Guid = temp[0];
                    so.Name = temp[1];
                    so.Displayname = temp[2];
                    so.MethodName = temp[3];
                    so.MethodDisplayName = temp[4];
                    so.PropertyDotNetType = temp[5];
                    so.PropertyType = temp[6];
                    so.MethodType = temp[7];

                    return so;
                }
            }

            // Reached for text without delimiters or with the wrong field count, even though
            // template fields may already have been filled.
            return null;
        }
    }
}
