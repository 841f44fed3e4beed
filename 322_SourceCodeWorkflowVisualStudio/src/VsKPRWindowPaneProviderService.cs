/*
 * Window pane provider that creates a VsKPRWindowPane for each design surface it is given. The
 * base service is given the service provider, the primary doc data and the ".kprx" extension;
 * VsKPRDesignerLoader supplies the loader host and doc data.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Design.Serialization;
using Microsoft.VisualStudio.Shell.Interop;

using SourceCode.VisualStudio.Design;

namespace SourceCode.Workflow.VisualStudio
{
    class VsKPRWindowPaneProviderService : VsWindowPaneProviderService
    {
        #region Constructors
        internal VsKPRWindowPaneProviderService(IServiceProvider provider, DocData docData) : base(provider, docData, ".kprx") {}
        #endregion

        #region Overrides
        protected override DesignerWindowPane CreateWindowPaneInstance(System.ComponentModel.Design.DesignSurface surface)
        {
            return new VsKPRWindowPane(surface);
        }
        #endregion
    }
}
