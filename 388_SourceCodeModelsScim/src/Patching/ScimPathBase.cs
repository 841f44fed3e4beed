/*
 * Base for path helpers, with text substitution applied from a key-to-value mapping.
 */
namespace SourceCode.Models.Scim.Patching
{
    public class ScimPathBase
    {
        internal string ApplyMapping(string filterString, System.Collections.Generic.Dictionary<string, string> mappings)
        {
            var tempString = filterString;
            foreach (var entry in mappings)
            {
                // Each replacement runs on the previous result, in dictionary enumeration order.
                tempString = tempString.Replace(entry.Key, entry.Value);
            }

            return tempString;
        }
    }
}
