using System;

namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// Encodes and decodes markup characters in strings.
    /// </summary>
    public static class EncryptionDecryption
    {
        /// <summary>
        /// encode '<' , '>' and '"' as entities
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string encode(string str)
        {
            // Ampersands are not encoded, so decode cannot tell an encoded "&lt;" from literal
            // text that already read "&lt;".
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            str = str.Replace("\"", "&quot;");
            return str;
        }

        /// <summary>
        /// decode encoded values
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string decode(string str)
        {
            // A null input throws here, just as in encode.
            str = str.Replace("&lt;", "<");
            str = str.Replace("&gt;", ">");
            str = str.Replace("&quot;", "\"");
            return str;
        }

    }
}
