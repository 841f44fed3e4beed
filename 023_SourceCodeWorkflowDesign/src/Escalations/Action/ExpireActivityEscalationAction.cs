/*
 * Defines an escalation action that expires its activity. Like the default action, it attaches a
 * WindowsWorkflowExtender and loads its code files from its own disk path. Before a build, it also
 * writes the owning activity's name into the extender configuration, found through the Escalation
 * parent. Save, load, cloning and disposal defer to the base class.
 */
using System;



using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Escalations.Resources;

namespace SourceCode.Workflow.Design.Escalations.Action
{
    public class ExpireActivityEscalationAction : EscalationAction, IEscalationTypeDescription
    {
        public ExpireActivityEscalationAction() : base()
        {
            // Set here because both PrepareCodeFiles and PrepareConfigurationForBuild dereference
            // Extender.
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
            // Loading is skipped when no process is attached or code files already exist, which
            // keeps repeated preparation from duplicating entries.
            if (Extender.Process != null  && Extender.CodeFiles.Count == 0)
            {
                foreach (CodeFile file in new CodeFileResolver(Extender, @"Escalation.EscalationItem\ExpireActivityEscalationAction").GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(file);
                }
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // This requires Parent to be an Escalation whose own Parent is an Activity. Otherwise
            // an as-cast gives null and the member access throws NullReferenceException. The name
            // is stored under the key ActivityName.
            Extender.Configuration["ActivityName"] = ConfigSettingFactory.CreateField<string>(((Parent as Escalation).Parent as Activity).Name);
        }

        public override T Clone<T>()
        {
            // Cloning goes through the concrete type, so a T this class does not derive from or
            // implement yields null.
            return base.Clone<ExpireActivityEscalationAction>() as T;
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
                return Resource.TypeDescription_ExpireActivityEscalationAction;
            }
        }

        #endregion
    }
}
