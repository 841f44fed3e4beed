/*
 * Editor factory that gives Visual Studio a new VsKPRDesignerLoader on each CreateDesignerLoader
 * call and reports its own GUID as its command GUID. The Guid attribute and KPREditorsFactory hold
 * the same value, differing only in letter case. As a result, typeof(VsKPREditorFactory).GUID,
 * which VsKPRWindowPane uses, equals CommandGuid here.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using VsDesigner = Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;

using SourceCode.VisualStudio;
using SourceCode.VisualStudio.Design;

namespace SourceCode.Workflow.VisualStudio
{
    [Guid("20FA1BBD-64CF-4e57-BD60-8FB447D397C2")]
    internal class VsKPREditorFactory : VsEditorFactory
    {
        #region Constants
        /// <summary>
        /// Must stay equal to the class's Guid attribute, because window panes read the GUID from
        /// that attribute.
        /// </summary>
        internal static readonly Guid KPREditorsFactory = new Guid("{20fa1bbd-64cf-4e57-bd60-8fb447d397c2}");
        #endregion

        #region Constructors
        public VsKPREditorFactory(WorkflowPackage package) : base(package)
        {
        }
        #endregion

        #region Overrides
        protected override Guid CommandGuid
        {
            get
            {
                return KPREditorsFactory;
            }
        }

        protected override global::Microsoft.VisualStudio.Designer.Interfaces.IVSMDDesignerLoader CreateDesignerLoader()
        {
            return new VsKPRDesignerLoader();
        }
        #endregion
    }
}
