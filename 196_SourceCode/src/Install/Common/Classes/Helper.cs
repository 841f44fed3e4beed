using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using SourceCode.Install.Common.Classes.ProductConfig;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Reads the product configuration: attributes, variables, conditions and enum string values.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// A missing attribute gives an empty string, or throws when it is required.
        /// </summary>
        public static string GetAttributeValue(XmlNode node, string attribute, bool required = false)
        {
            XmlNode item = node.Attributes == null ? null : node.Attributes.GetNamedItem(attribute);
            if (item != null)
                return item.Value;

            if (required)
                throw new Exception(string.Format("Required attribute '{0}' is missing on node '{1}'.", attribute, node.Name));

            return string.Empty;
        }

        public static string ReplaceVars(string sVars, Dictionary<string, string> configVars)
        {
            return ComponentRegistry.ReplaceVars(sVars, configVars);
        }

        /// <summary>
        /// An empty condition holds. Otherwise the variables are replaced and the condition is read
        /// as "a=b" parts joined by '&amp;' (all hold) or '|' (one holds); a '!' before a side negates
        /// its part.
        /// </summary>
        public static bool ConditionValid(string condition, Dictionary<string, string> configVars)
        {
            if (string.IsNullOrEmpty(condition))
                return true;

            condition = ReplaceVars(condition, configVars);
            char divider = condition.Contains("|") ? '|' : '&';
            foreach (string part in condition.Split(divider))
            {
                string[] sides = part.Split('=');
                bool pass = sides[0].Trim().TrimStart('!').Equals(sides[1].Trim().TrimStart('!'), StringComparison.OrdinalIgnoreCase);
                if (sides[0].Trim().StartsWith("!") || sides[1].Trim().StartsWith("!"))
                    pass = !pass;

                if (pass == (divider == '|'))
                    return pass;
            }
            return divider == '&';
        }

        /// <summary>
        /// The URL without the port after its host: "https://host:443/x" gives "https://host/x".
        /// </summary>
        public static string RemovePortFromURL(string url)
        {
            return Regex.Replace(url, @"^([^:/]+://[^/:]+):\d+", "$1");
        }

        /// <summary>
        /// The scheme and authority of the URI as written, without its path: "https://host:443/x" gives "https://host:443".
        /// </summary>
        public static string RemoveAbsolutePathFromUri(string uri)
        {
            int start = uri.IndexOf("://", StringComparison.Ordinal);
            int slash = uri.IndexOf('/', start < 0 ? 0 : start + 3);
            return slash < 0 ? uri : uri.Substring(0, slash);
        }

        /// <summary>
        /// The text of the member's StringValue attribute, or its name when it has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? null : (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].StringValue : value.ToString();
        }
    }
}
