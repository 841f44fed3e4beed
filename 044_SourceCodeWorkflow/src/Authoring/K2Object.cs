using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This object serves as a base class for almost all Workflow authoring objects.
    /// </summary>
    [DebuggerDisplay("{new DebuggerDisplayK2ObjectProxy(this)}")]
    public abstract class K2Object : NamedObject, IK2Object
    {
        /// <summary>
        /// Constructor to build a new instance of a <see cref="K2Object"/>.
        /// </summary>
        protected K2Object() : base()
        {
        }

        /// <summary>
        /// The design time commands (or verbs) allowable for this object.
        /// </summary>
        public virtual WorkflowDesignerVerbCollection Verbs
        {
            // Returns a new empty collection on every call. Changes made to it are not kept;
            // derived types override this to supply verbs.
            get { return new WorkflowDesignerVerbCollection(); }
        }

        private void Unlock(object sender, EventArgs e)
        {
            Locked = false;
        }

        private void Lock(object sender, EventArgs e)
        {
            Locked = true;
        }

        /// <summary>
        /// The base adds nothing. Overrides append their own workflow objects to the supplied list.
        /// </summary>
        internal virtual void CollectWorkflowObjects(ArrayList list)
        {
        }
    }
}
