using System;

namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// The error of a report that the viewer could not show.
    /// </summary>
    public class ReportEventArgs : EventArgs
    {
        public ReportEventArgs(string reportError)
        {
            ReportError = reportError;
        }

        public string ReportError { get; private set; }
    }
}
