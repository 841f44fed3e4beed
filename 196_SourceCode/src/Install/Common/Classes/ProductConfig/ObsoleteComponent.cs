/*
 * Holds an obsolete component's id, message and list of replacements, which is built from a
 * comma-separated string.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class ObsoleteComponent
    {
        public string Guid;
        public string Message;
        public List<string> ReplacedBy;

        public ObsoleteComponent(string guid, string message, string replacedby)
        {
            Guid = guid;
            Message = message;
            if (string.IsNullOrEmpty(replacedby))
            {
                ReplacedBy = new List<string>();
            }
            else
            {
                // Items are not trimmed: "a, b" yields "a" and " b". Null or empty input gives an
                // empty list.
                ReplacedBy = replacedby.Split(',').ToList();
            }
        }
    }
}
