/*
 * Defines a view that belongs to a process through its container. It names its layout from the
 * process's server folder path, the process name and the view name, and its contained list is the
 * process's Views. Subclasses can add designer verbs and collect workflow objects, which by
 * default add nothing.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring.Design;
using System.ComponentModel;
using SourceCode.Workflow.Authoring.Design.Serialization;
using SourceCode.Workflow.Authoring.Environment;
using System.Collections;
using System.Drawing.Design;

namespace SourceCode.Workflow.Authoring
{
    [ViewCategory]
    [LocalizedDisplayName(typeof(Resources), "WorkflowViewDisplayName")]
    [LocalizedDescription(typeof(Resources), "WorkflowViewDescription")]
    public abstract class WorkflowView : View, IK2Object
    {
        public WorkflowView()
            : base()
        {
        }

        /// <summary>Gets the Process instance this view belongs to</summary>
        public Process Process { get { return Container as Process; } }

        #region DisableOverrideProperties

        [Browsable(false)]
        public override string LayoutName
        {
            get
            {
                // Computed once and stored in the base property, and requires the view to be
                // inside a Process. For example, folder "A\B", process "P" and view "V" give
                // "A\B-P-V", which becomes "A-B-P-V" after backslashes are replaced.
                if (string.IsNullOrEmpty(base.LayoutName))
                    base.LayoutName = (this.Process.ServerFolderPath + "-" + this.Process.Name + "-" + this.Name).Replace("\\", "-");

                return base.LayoutName;
            }
            set
            {
                base.LayoutName = value;
            }
        }

        #endregion

        /// <summary>
        /// Does nothing by default, so the list is left unchanged.
        /// </summary>
        virtual internal void CollectWorkflowObjects(ArrayList list)
        {
        }

        /// <summary>Override this to insert your custom verbs in the Workflow Designer surface</summary>
        [Browsable(false)]
        public virtual WorkflowDesignerVerbCollection Verbs { get { return new WorkflowDesignerVerbCollection(); } }

        /// <summary>
        /// Returns Process.Views.
        /// </summary>
        protected sealed override System.Collections.IEnumerable ContainedList
        {
            get { 
                // Null when the view is not inside a process.
                return this.Process == null ? null :
                    (IEnumerable)this.Process.Views;
            }
        }
    }
}
