/*
 * Keeps a global map from sensitive values to replacement labels, which every logger applies
 * through RedactMessage by plain substring replacement.
 */
using System.Collections.Generic;

namespace SourceCode.Install.Logging
{
    public static class RedactionStore
    {
        public const string RedactionTemplate = "*Redacted: {0}*";

        public const string RedactedString = "*Redacted*";

        public static Dictionary<string, string> RedactionDictionary = new Dictionary<string, string>();

        public static void AddRedaction(string value, string id)
        {
            // Values shorter than three characters are refused; null passes this test but is then
            // ignored by the IsNullOrEmpty check.
            if (value != null && value.Length < 3) // Skip adding redactions for common strings, such as a single numeric '0'
            {
                Log.Write("Skip adding redaction for very short/common string.");
                return;
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (!RedactionDictionary.ContainsKey(value))
                {
                    Log.WriteDebug($"Added Redaction: {id}");
                    // The id is substituted verbatim for the value; a repeated value keeps its
                    // first id.
                    RedactionDictionary.Add(value, id);
                }
                else
                {
                    Log.WriteDebug("Value already redacted");
                }
            }
        }

        public static string RedactMessage(string message)
        {
            foreach (var redacted in RedactionDictionary.Keys)
            {
                // Replacements run in dictionary enumeration order, case-sensitively; when one
                // value contains another, this order decides which label appears.
                message = message.Replace(redacted, RedactionDictionary[redacted]);
            }

            return message;
        }
    }
}
