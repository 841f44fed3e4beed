// Stand-in (see the project file): writes Web API trace records at or above its minimum level to
// System.Diagnostics.Trace.
using System.Diagnostics;
using System.Net.Http;

namespace System.Web.Http.Tracing
{
    public class SystemDiagnosticsTraceWriter : ITraceWriter
    {
        public TraceLevel MinimumLevel { get; set; } = TraceLevel.Info;

        public void Trace(HttpRequestMessage request, string category, TraceLevel level, Action<TraceRecord> traceAction)
        {
            if (level == TraceLevel.Off || level < MinimumLevel || traceAction == null)
                return;
            var record = new TraceRecord(request, category, level);
            traceAction(record);
            string text = string.Format("{0} {1} {2} {3} {4}", record.Level, record.Category, record.Operator, record.Operation,
                record.Exception != null ? record.Exception.ToString() : record.Message);
            if (level >= TraceLevel.Error)
                System.Diagnostics.Trace.TraceError(text);
            else if (level == TraceLevel.Warn)
                System.Diagnostics.Trace.TraceWarning(text);
            else
                System.Diagnostics.Trace.TraceInformation(text);
        }
    }
}
