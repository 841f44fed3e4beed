// Stand-in (see the project file): registers the trace writer as the configuration's ITraceWriter.
using System.Web.Http.Tracing;

namespace System.Web.Http
{
    public static class SystemDiagnosticsTracingExtensions
    {
        public static SystemDiagnosticsTraceWriter EnableSystemDiagnosticsTracing(this HttpConfiguration configuration)
        {
            var writer = new SystemDiagnosticsTraceWriter();
            configuration.Services.Replace(typeof(ITraceWriter), writer);
            return writer;
        }
    }
}
