using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Used to expire an item.
    /// </summary>
    public class ExpireActivityEscalationAction : EscalationAction
    {
        private K2Field _outcomes;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ExpireActivityEscalationAction()
        {
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ExpireActivityEscalationAction));
        }

        #region ISerializable Interface Implementation

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Uses the field so an unused default list is not saved.
            if (this._outcomes != null)
            {
                content.SetProperty("Outcomes", this._outcomes);
            }
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Resets the execution binding after base load, which may have restored a different
            // extender.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.ExpireActivityEscalationAction));

            if (content.HasProperty("Outcomes"))
            {
                // Goes through the setter, so the loaded field is forced to be a string list.
                this.Outcomes = content.GetPropertyAsPersistableObject("Outcomes") as K2Field;
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Assumes the chain action, then Escalation, then Activity; a different parent makes
            // one of the casts null and throws.
            var activity = (this.Parent as Escalation).Parent as Activity;
            // The runtime is given the expiring activity's name as a single string value.
            this.Extender.Configuration["ActivityName"] = new K2Field(new ValueTypePart() { ValueType = typeof(string), Value = activity.Name, IsList = false });
            this.Extender.Configuration["Outcomes"] = this.Outcomes;
        }
        #endregion

        #region Other Declarations

        /// <summary>
        ///     Gets/Sets Activity Outcomes.
        /// </summary>
        [System.ComponentModel.Editor(typeof(System.Drawing.Design.UITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public K2Field Outcomes
        {
            get 
            {
                if (_outcomes == null)
                {
                    // The default is an empty string list, created on first read.
                    _outcomes = new K2Field { IsList = true, ValueType = typeof(string) };
                }

                return _outcomes;
            }

            set
            {
                if (value != null)
                {
                    // Any assigned field is changed in place to a string list, which is the shape
                    // the runtime reads.
                    value.IsList = true;
                    value.ValueType = typeof(string);
                }

                this.OnNotifyPropertyChanged("Outcomes", ref this._outcomes, value);
            }
        }
        #endregion

        #region Objects.Object Overrides
        /// <summary>
        /// Makes a copy of the current object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        /// <remarks>
        /// <p>This makes a duplicate of the current object, and returns it.</p>
        /// </remarks>
        public override T Clone<T>()
        {
            ExpireActivityEscalationAction newItem = base.Clone<ExpireActivityEscalationAction>();
            // Outcomes are cloned only when set, so the copy never shares the original's field.
            if (newItem != null && this._outcomes != null)
            {
                newItem.Outcomes = this._outcomes.Clone<K2Field>();
            }

            return newItem as T;
        }
        #endregion

        #region Disposable Interface Implementation

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Unlike the sibling actions, outcomes are disposed whether or not disposing is true,
            // and after base cleanup.
            base.Dispose(disposing);

            if (this._outcomes != null && !this._outcomes.IsDisposed)
            {
                this._outcomes.Dispose();
            }
        }

        #endregion
    }
}
