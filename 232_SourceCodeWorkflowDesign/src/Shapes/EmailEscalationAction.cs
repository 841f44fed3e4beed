using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Attributes;
using SourceCode.Framework;
using System;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Send email action.
    /// </summary>
    public class EmailEscalationAction : EscalationAction
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public EmailEscalationAction()
        {
            // Binds this action to the mail execution type whose configuration BaseItem fills at
            // build time.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Mail.EmailEscalationAction));
        }
         
        #region BaseItem Property

        /// <summary>
        ///     Holds a reference to the configuration data for this email activity (who to, subject etc).
        /// </summary>
        private EmailItemBase _baseItem;

        /// <summary>
        ///     A reference to the configuration data for this template based email activity (who to, subject etc).
        /// </summary>
        public EmailItemBase BaseItem
        {
            // Created on first read, so BaseItem is never null when read through the property;
            // this also means the save check always passes.
            get
            {
                if (_baseItem == null)
                    this.BaseItem = new EmailItemBase();

                return _baseItem;
            }
            set { OnNotifyPropertyChanged("BaseItem", ref _baseItem, value); }
        }
        #endregion

        #region ISerializable Interface Implementation

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (this.BaseItem != null)
                content.SetProperty("BaseItem", this.BaseItem);
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("BaseItem"))
            {
                // The loaded item replaces the current one; the old one is not disposed here.
                this.BaseItem = (EmailItemBase)content.GetPropertyAsPersistableObject("BaseItem");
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
            // The mail settings are deep-cloned so the copy does not share them with the original.
            EmailEscalationAction newItem = base.Clone<EmailEscalationAction>();
                if (this.BaseItem != null)
                    newItem.BaseItem = this.BaseItem.Clone<EmailItemBase>();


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
            if (disposing)
            {
                // Uses the field, so reading the property cannot create an item just to dispose
                // it.
                this._baseItem?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            // Runs after the base preparation, so the mail settings are written into the extender
            // last.
            this.BaseItem.PrepareConfigurationForBuild(this.Extender);
        }
    }
}
