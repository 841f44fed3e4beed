/*
 * Ties a web process node to the process node it represents and keeps the two in step. The process
 * is found through the first ProcessNodeRef child and its linked node; renames, source or target
 * choices, comparison status and validation results pass between them. Comparison and validation
 * prefer the process's results when it has meaningful ones, so the web process shows the same
 * state. Conflict resolving is enabled only while a linked process with a comparison result exists
 * and this node has a checkbox.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing a web process node.
    /// This keeps the reference to a corresponding process and in one sense represents the process node and handles event and process synchronisation.
    /// </summary>
    internal class WebProcessNode : ComplexTypeNode, ISupportConditionalResolving
    {
        /// <summary>
        /// Cached first ProcessNodeRef child, found lazily by the ProcessNodeRef property.
        /// </summary>
        ProcessNodeRef _procNodeRef;

        /// <summary>
        /// Initialises a new instance of the WebProcessNode class.
        /// </summary>
        /// <param name="type">complex type reference to a web process</param>
        public WebProcessNode(ComplexType type) : base(type) { }

        protected override void OnModelItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelItemPropertyChanged(sender, e);
            // Only a Name change is copied to the process item; other property changes stay on
            // this node.
            if (e.PropertyName == "Name")
            {
                var procNode = this.ProcessNode;
                if (procNode != null)
                {
                    procNode.UnderlyingItem.Name = this.UnderlyingItem.Name;
                }
            }
        }

        protected override void OnCompare()
        {
            base.OnCompare();

            // Result code 2004 replaces the status with the incompatible workflow text shown as a
            // hyperlink, and the process result is not merged.
            if (ComparisonResult != null && ComparisonResult.Code == 2004)
            {
                Status = Resources.IncompatibleWorkflow;
                StatusIsHyperlink = true;
                return;
            }

            // add in process comparison results
            var procNode = this.ProcessNode;
            // A process result other than NoChange overrides this node's own result and status.
            if (procNode != null && procNode.ComparisonResult != null && procNode.ComparisonResult.Status != ComparisonResultStatus.NoChange)
            {
                SetComparisonResult(procNode.ComparisonResult);
                ModelViewNodeBase.SetNodeComparisonStatus(this, procNode.ComparisonResult);
            }
        }

        public ProcessNodeRef ProcessNodeRef
        {
            get
            {
                // A found ref is kept; when no child matches, the field stays null and the
                // children are searched again on the next access.
                if (_procNodeRef == null)
                {
                    _procNodeRef = this.Nodes.Where(x => x is ProcessNodeRef).Cast<ProcessNodeRef>().FirstOrDefault();
                }
                return _procNodeRef;
            }
        }

        public ProcessNode ProcessNode
        {
            get
            {
                var procNodeRef = this.ProcessNodeRef;
                if (procNodeRef != null)
                {
                    return procNodeRef.LinkedNode as ProcessNode;
                }

                return null;
            }
        }

        internal override void AutoResolve(ComparisonResult comparisonResult)
        {
            // Code 202 takes the target; otherwise DifferentInTarget takes the source and every
            // other case goes to the base.
            if (comparisonResult.Code == 202)
            {
                UseTarget(comparisonResult.Target);
            }
            else
            {
                if (comparisonResult.ComparisonStatus == ComparisonStatus.DifferentInTarget)
                {
                    UseSource(comparisonResult.Source);
                }
                else
                {
                    base.AutoResolve(comparisonResult);
                }
            }
        }

        #region ISupportConditionalResolving

        public bool IsConflictResolvingEnabled
        {
            get
            {
                var procNode = this.ProcessNode;

                return (procNode != null && procNode.ComparisonResult != null && this.HasCheckbox);
            }
        }
        #endregion


        public override void UseTarget(ITypedItem refItem)
        {
            // Use target of process node
            base.UseTarget(refItem);
            var procNode = this.ProcessNode;
            // The process follows with its own target; when its result has no target, a Process
            // TypeRef named after refItem, whose base chain runs through Object to
            // PersistableObject, stands in so the process can still be deployed.
            if (procNode != null && procNode.ComparisonResult != null && procNode.ComparisonResult.Target != null)
            {
                procNode.UseTarget(procNode.ComparisonResult.Target);
            }
            else if (procNode != null && procNode.ComparisonResult != null && procNode.ComparisonResult.Target == null)
            {
                // If missing in target, then create Process dummy reference instead so that it can be deployed
                ITypedItem targetItem = new TypeRef(refItem.Name, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow", new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"))));
                procNode.UseTarget(targetItem);
            }
        }

        public override void UseSource(ITypedItem refItem)
        {
            // Use source of process node
            base.UseSource(refItem);
            var procNode = this.ProcessNode;
            // The process takes its own source only when its result has one; otherwise only this
            // node changes.
            if (procNode != null && procNode.ComparisonResult != null && procNode.ComparisonResult.Source != null)
            {
                procNode.UseSource(procNode.ComparisonResult.Source);
            }
        }

        protected override void OnValidate()
        {
            // Any process validation results replace this node's own validation; base validation
            // runs only when the process has none.
            if (ProcessNode != null && ProcessNode.ValidationResults != null && ProcessNode.ValidationResults.Any())
            {
                SetValidationResults(ProcessNode.ValidationResults);
                SetNodeValidationStatus(this, ProcessNode.ValidationResults);
                return;
            }
            base.OnValidate();
        }

    }
}
