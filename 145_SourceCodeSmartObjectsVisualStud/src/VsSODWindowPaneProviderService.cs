/*
 * Window pane provider for .sodx documents. The extension is passed to the base along with the
 * service provider and document data, and each design surface gets a new VsSODWindowPane.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Design.Serialization;
using SourceCode.VisualStudio;

namespace SourceCode.SmartObjects.VisualStudio
{
  internal class VsSODWindowPaneProviderService : VsWindowPaneProviderService
  {
    internal VsSODWindowPaneProviderService(IServiceProvider provider, DocData docData)
      : base(provider, docData, ".sodx") { }

    protected override DesignerWindowPane CreateWindowPaneInstance(DesignSurface surface)
    {
      return new VsSODWindowPane(surface);
    }
  }
}
