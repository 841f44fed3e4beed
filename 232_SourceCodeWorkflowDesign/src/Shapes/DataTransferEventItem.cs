using SourceCode.Framework.Data;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Data Transfer Configuration
    /// </summary>
    public class DataTransferEventItem : EventItem
    {
        /// <summary>
        ///     Backing field for the mappings.
        /// </summary>
        private DataMappingCollection _mappings;

        /// <summary>
        ///     Gets or sets the mappings.
        /// </summary>
        /// <value>The mappings.</value>
        public DataMappingCollection Mappings
        {
            get { return _mappings; }
            set { OnNotifyPropertyChanged("Mappings", ref _mappings, value); }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DataTransferEventItem()
        {
            // Binds the design item to its runtime execution type, whose Configuration receives
            // the mappings at build time.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Data.DataTransferEventItem));
            _mappings = new DataMappingCollection(this);
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            
            // The extender is set again after base load, so whatever base load restored is
            // replaced by this execution type.
            this.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Data.DataTransferEventItem));

            if (content.HasProperty("Mappings"))
            {
                // Fills the existing list in place, so the collection keeps this item as its
                // parent.
                content.GetListProperty("Mappings", this.Mappings);
            }
        }

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty or null mappings are not written, and load then keeps the empty list from the
            // constructor.
            if (_mappings?.Count > 0)
            {
                content.SetListProperty("Mappings", _mappings);
            }
        }

        /// <summary>
        /// Serialises the mappings into a single field stored under "Mappings" in the runtime
        /// configuration.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();
            this.Extender.Configuration["Mappings"] = this.Mappings.ToK2Field();
        }

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Mappings?.Dispose();
            }

            base.Dispose(disposing);
        }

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
            // Each mapping is cloned into the new item's own list rather than shared, so editing
            // the copy leaves the original untouched.
            DataTransferEventItem newItem = base.Clone<DataTransferEventItem>();
            
            if (this.Mappings?.Count > 0)
            {
                foreach (DataMapping mapping in this.Mappings)
                {
                    newItem.Mappings.Add(mapping.Clone<DataMapping>());
                }
            }

            return newItem as T;
        }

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
            SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();

            // Only one error is reported however many mappings are incomplete; the loop stops at
            // the first mapping without a source or destination.
            foreach (DataMapping mapping in this.Mappings)
            {
                if (mapping.Source == null ||
                    SourceCode.Workflow.Authoring.K2Field.IsNullOrEmpty(mapping.Destination))
                {
                    // The activity name is shown when known; the null checks let an item that is
                    // not attached to an event still validate.
                    errors.Add(new SourceCode.Framework.ValidationError(string.Format(SourceCode.Workflow.Design.Shapes.Properties.Resources.ex_InvalidDataMapping, this.Event?.Activity?.DisplayName), this));
                    break;
                }
            }

            return errors;
        }

        #endregion
    }
}
