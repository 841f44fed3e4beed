/*
 * Editor factory whose CreateDesignerLoader returns a new VsSODDesignerLoader on each call. Its
 * command GUID comes from the Guid attribute on this class, and the window pane reuses it.
 */
using System;
using Microsoft.VisualStudio.Designer.Interfaces;
using SourceCode.VisualStudio;

namespace SourceCode.SmartObjects.VisualStudio
{
  [System.Runtime.InteropServices.Guid("8B749700-97a9-4de9-bd6c-2e960d8beca1")]
  internal class VsSODEditorsFactory : VsEditorFactory
  {
    protected override Guid CommandGuid => typeof(VsSODEditorsFactory).GUID;

    public VsSODEditorsFactory(WorkflowPackage package)
      : base(package)
    { }

    protected override IVSMDDesignerLoader CreateDesignerLoader()
    {
      return new VsSODDesignerLoader();
    }
  }
}
