#region

using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    internal partial class HostBase {
        /// <summary>
        /// Keeps the framework context and the logger it hosts, if any.
        /// </summary>
        /// <param name="FrameWorkContext">Reference to a Framework implementation instance</param>
        public HostBase(IFramework FrameWorkContext) {
            m_FrameWorkContext = FrameWorkContext;
            m_SCLogger = (ILogger) FrameWorkContext.GetHostedService(typeof(ILogger));
        }
    }
}
