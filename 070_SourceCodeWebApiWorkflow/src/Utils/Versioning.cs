/*
 * Holds one static, settable dictionary of version entries, which stays null until something
 * assigns it.
 */
using System.Collections.Generic;
using Swashbuckle.Application;

namespace SourceCode.Web.Api.Workflow.Utils
{
    internal static class Versioning
    {
        public static Dictionary<string, object> Versions { get; set; }
    }
}
