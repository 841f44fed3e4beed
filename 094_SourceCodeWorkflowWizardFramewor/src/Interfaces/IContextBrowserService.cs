/*
 * Disposable service provider that creates IContextBrowser instances from a context object and a
 * provider, and holds state shared with them: filter, selected path, window handle, context and
 * parent.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.WizardFramework.Interfaces
{
    public interface IContextBrowserService : IServiceProvider, IDisposable
    {
        IContextBrowser CreateContextBrowser(object context, IServiceProvider provider);

        void SetFilter(Type[] filter);
        void ResetFilter();
        List<TreeItemState> SelectedPath { get; }
        IntPtr WindowHandle { get; set; }
        object Context { get; set; }
        object Parent { get; set; }
        bool CanChangeContext { get;  set; }
    }
}
