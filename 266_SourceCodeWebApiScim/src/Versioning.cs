/*
 * Holds a process-wide, settable dictionary of versions keyed by string.
 */
using System.Collections.Generic;

namespace SourceCode.Web.Api.Scim
{
    internal static class Versioning
    {
        public static Dictionary<string, object> Versions { get; set; }
    }
}
