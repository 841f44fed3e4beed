// Stand-in for the data tools' DataObjectIdentifierConverter: turns an object identifier into its
// text and back, part by part, through the provider's overrides.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Data
{
    public abstract class DataObjectIdentifierConverter
    {
        public string ConvertToString(string typeName, object[] identifier)
        {
            List<string> parts = new List<string>();
            foreach (object part in identifier)
            {
                string text = FormatPart(typeName, part, true);
                if (!string.IsNullOrEmpty(text))
                    parts.Add(text);
            }
            return string.Join(".", parts.ToArray());
        }

        public object[] ConvertToArray(string typeName, string identifier)
        {
            string[] parts = SplitIntoParts(typeName, identifier);
            object[] result = new object[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                result[i] = UnformatPart(typeName, parts[i]);
            return result;
        }

        protected abstract string[] SplitIntoParts(string typeName, string identifier);

        protected abstract object UnformatPart(string typeName, string identifierPart);

        protected abstract string FormatPart(string typeName, object identifierPart, bool withQuotes);
    }
}
