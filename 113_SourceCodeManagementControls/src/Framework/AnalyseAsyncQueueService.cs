/*
 * Exposes the base async task manager, built from a provider and parent control, through
 * IAnalyseAsyncQueueService.
 */
namespace SourceCode.Management.Controls.Framework
{
    using System;
    using System.Windows.Forms;

    internal class AnalyseAsyncQueueService : AsyncTaskManagerService, IAnalyseAsyncQueueService
    {
        public AnalyseAsyncQueueService(IServiceProvider provider, Control parent)
            : base(provider, parent)
        {
        }
    }
}
