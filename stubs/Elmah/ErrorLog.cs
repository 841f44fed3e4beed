// Stand-in (see the project file): the site's error log; each entry goes to the trace listeners.
using System;
using System.Diagnostics;
using System.Web;

namespace Elmah
{
    public class ErrorLog
    {
        private static readonly ErrorLog Default = new ErrorLog();

        public static ErrorLog GetDefault(HttpContext context)
        {
            return Default;
        }

        /// <summary>Writes the error and gives the id it is logged under.</summary>
        public virtual string Log(Error error)
        {
            string id = Guid.NewGuid().ToString();
            Trace.TraceError("{0} {1} {2} {3}: {4}", id, error.StatusCode, error.Url, error.Type, error.Exception);
            return id;
        }
    }
}
