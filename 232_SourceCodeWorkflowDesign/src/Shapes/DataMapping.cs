using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.ComponentModel;

namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    ///     Container for the data mapping.
    /// </summary>
    public class DataMapping : PersistableContainerObject
    {
        /// <summary>
        ///     Private source backing field
        /// </summary>
        private K2Field _source;

        /// <summary>
        ///     Gets/Sets a source CALRELIO field.
        /// </summary>
        [NotifyParentProperty(true)]
        public K2Field Source
        {
            // Change notification passes through OnNotifyPropertyChanged; NotifyParentProperty
            // lets the owning item see edits to the field.
            get { return _source; }
            set { OnNotifyPropertyChanged("Source", ref _source, value); }
        }

        /// <summary>
        ///     Private destination backing field.
        /// </summary>
        private K2Field _destination;

        /// <summary>
        ///     Gets/Sets a destination CALRELIO field.
        /// </summary>
        [NotifyParentProperty(true)]
        public K2Field Destination
        {
            get { return _destination; }
            set { OnNotifyPropertyChanged("Destination", ref _destination, value); }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public DataMapping()
        {
            // Both fields start as empty fields owned by this mapping, so Source and Destination
            // are not null on a new mapping.
            _source = new K2Field(this);
            _destination = new K2Field(this);
        }

        /// <summary>
        /// Gets the parent container list.
        /// </summary>
        /// <value></value>
        protected override System.Collections.IEnumerable ContainedList => ((DataTransferEventItem)Container)?.Mappings;

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Source"))
            {
                // A missing property leaves the empty field from the constructor in place.
                Source = (K2Field)content.GetPropertyAsPersistableObject("Source");
            }
            if (content.HasProperty("Destination"))
            {
                Destination = (K2Field)content.GetPropertyAsPersistableObject("Destination");
            }
        }

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty fields are skipped, so a round trip turns them back into the constructor's
            // empty fields.
            if (!K2Field.IsNullOrEmpty(_source))
            {
                content.SetProperty("Source", _source);
            }
            if (!K2Field.IsNullOrEmpty(_destination))
            {
                content.SetProperty("Destination", _destination);
            }
        }

        /// <summary>
        /// Cleans up allocated resources.
        /// </summary>
        /// <param name="disposing">If this method is being called from Dispose, then whatever its currently doing can be impacted safely.  If this is false, then we're in the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The mapping owns both fields and disposes them along with itself.
                _source?.Dispose();
                _destination?.Dispose();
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
            DataMapping newMapping = base.Clone<DataMapping>();

            // Empty fields are not cloned; the copy keeps whatever fields the base clone gave it.
            if (!K2Field.IsNullOrEmpty(_source))
            {
                newMapping.Source = _source.Clone<K2Field>();
            }
            if (!K2Field.IsNullOrEmpty(_destination))
            {
                newMapping.Destination = _destination.Clone<K2Field>();
            }

            return newMapping as T;
        }
    }
}
