/*
 * Window pane that hosts the SmartObject design surface. It shares the editor factory's command
 * GUID, reports every toolbox item as unsupported, and builds its error view from the surface's
 * load errors.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using Microsoft.VisualStudio.Shell.Design;
using SourceCode.VisualStudio;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.SmartObjects.VisualStudio
{
  [System.Runtime.InteropServices.Guid("8CA877D4-8E28-4d3e-850E-D099CAFBC5F9")]
  internal sealed class VsSODWindowPane : VsDesignerWindowPane
  {
    public override Guid CommandGuid => typeof(VsSODEditorsFactory).GUID;

    public VsSODWindowPane(DesignSurface surface)
      : base(surface)
    { }

    protected override bool GetToolboxItemSupported(Microsoft.VisualStudio.OLE.Interop.IDataObject toolboxItem)
    {
      return false;
    }

    protected override FrameworkElement CreateErrorViewInstance()
    {
      return new KPREditorErrorView(Surface.LoadErrors);
    }
  }
}
