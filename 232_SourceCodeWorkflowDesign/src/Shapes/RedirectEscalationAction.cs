using System;
using System.Linq;
using System.Runtime.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Used to redirect an item.
    /// </summary>
    public class RedirectEscalationAction : EscalationAction
    {
        private UserTaskDestinationSet _destinationSet;

        public UserTaskDestinationSet DestinationSet
        {
            get
            {
                // Created on first read, so DestinationSet is never null when read through the
                // property.
                if (_destinationSet == null)
                    DestinationSet = new UserTaskDestinationSet();
                return _destinationSet;
            }
            set { OnNotifyPropertyChanged("DestinationSet", ref _destinationSet, value); }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public RedirectEscalationAction()
        {
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.RedirectEscalationAction));
        }

        #region ISerializable Interface Implementation

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The property getter creates an empty set if needed, so a destination set is always
            // saved.
            if (this.DestinationSet != null)
                content.SetProperty("DestinationSet", this.DestinationSet);
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            
            if (content.HasProperty("DestinationSet"))
                this.DestinationSet = (UserTaskDestinationSet)content.GetPropertyAsPersistableObject("DestinationSet");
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
            RedirectEscalationAction newAction = base.Clone<RedirectEscalationAction>();
            // Deep-copies the destinations so redirects set on the copy do not change the
            // original.
            if (this._destinationSet != null)
                newAction.DestinationSet = this._destinationSet.Clone<UserTaskDestinationSet>();

            return newAction as T;
        }
        #endregion

        #region Disposable Interface Implementation

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._destinationSet?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Validate

        /// <summary>
        /// Called to validate an item.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// <para>This lays down the rules for what would make this item valid.</para>
        /// </remarks>
        protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
        {
            var errors = base.Validate();
            // Reports an error only for an existing but empty list; a null Destinations collection
            // raises no error here.
            if (this.DestinationSet?.Destinations?.Count == 0)
            {
                errors.Add(new SourceCode.Framework.ValidationError("No Destinations configured for this action."));
            }
            return errors;
        }


        #endregion

        protected override void PrepareConfigurationForBuild()
        {
            // Base preparation is not called here; only the destinations are written to the
            // configuration.
            this.Extender.Configuration["Destinations"] = this.DestinationSet.ToK2Field();
        }
    }
}
