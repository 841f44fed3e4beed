/*
 * Designer window pane for process documents. It reports the editor factory's Guid attribute as
 * its command GUID, so it carries the same value as VsKPREditorFactory.CommandGuid. When an error
 * view is needed, it builds a KPREditorErrorView from the design surface's load errors.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Design.Serialization;
using Microsoft.VisualStudio.Shell.Interop;

using SourceCode.VisualStudio.Design;
using SourceCode.VisualStudio.Design.Serialization;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.VisualStudio
{
    [Guid("3907DE28-66F7-4797-B64A-FAA488B2C7C0")]
    internal class VsKPRWindowPane : VsDesignerWindowPane
    {
        #region Constructors
        public VsKPRWindowPane(DesignSurface surface) : base(surface) {}
        #endregion

        #region Properties
        public override Guid CommandGuid
        {
            get { return typeof(VsKPREditorFactory).GUID; }
        }
        #endregion

        #region Methods
        protected override FrameworkElement CreateErrorViewInstance()
        {
            // The error view is built from the surface's load errors, so it shows what went wrong
            // while loading.
            return new KPREditorErrorView(base.Surface.LoadErrors);
        }
        #endregion
    }
}
