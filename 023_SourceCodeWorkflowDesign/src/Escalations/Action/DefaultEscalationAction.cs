/*
 * Defines the default escalation action. The constructor attaches a WindowsWorkflowExtender, and
 * PrepareCodeFiles fills that extender's code files from disk under a fixed path. TypeDescription
 * supplies the display text from the resource table, and save, load, build configuration, cloning
 * and disposal defer to the base class.
 */
using System;



using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;

namespace SourceCode.Workflow.Design.Escalations.Action
{
    public class DefaultEscalationAction: EscalationAction, IEscalationTypeDescription
    {
        public DefaultEscalationAction()
            : base()
        {
            // PrepareCodeFiles reads Extender, so it must be set before any build step runs.
            Extender = new WindowsWorkflowExtender();
        }

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            // Files are loaded only once a process is attached and the collection is still empty,
            // so repeated calls keep existing files and add no duplicates.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                foreach (CodeFile file in new CodeFileResolver(Extender, @"Escalation.EscalationItem\DefaultEscalateAction").GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(file);
                }
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            
        }

        public override T Clone<T>()
        {
            // The base clone is made as this concrete type, and the as-cast yields null if T is
            // not compatible with it.
            return base.Clone<DefaultEscalationAction>() as T;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region IEscalationTypeDescription Members

        public string TypeDescription
        {
            get
            {
                return Resource.TypeDescription_DefaultEscalationAction;
            }
        }

        #endregion
    }
}
