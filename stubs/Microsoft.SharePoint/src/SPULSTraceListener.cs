// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Diagnostics;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Writes trace messages to SharePoint's unified log; with no farm log here they go to the
    /// standard error stream, under their category.
    /// </summary>
    public class SPULSTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            Console.Error.Write(message);
        }

        public override void WriteLine(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
