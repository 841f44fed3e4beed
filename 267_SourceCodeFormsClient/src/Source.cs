/*
 * Describes one data source of a view: its guid, name, the type and id of what it refers to, its
 * display names and version, and a context type and id. It also has optional properties and
 * fields. SourceCollection creates each Source with its view and calls Load, which reads these
 * values in a fixed order. Control.Field searches the Fields of a view's sources to resolve a
 * field guid.
 */
using System;

namespace SourceCode.Forms.Client
{
    public sealed class Source : IClientObjectWithGuid
    {
        private Guid _guid;
        private string _name;
        private string _sourceID;
        private string _sourceName;
        private string _sourceDisplayName;
        private ViewSourceType _sourceType;
        private int _sourceVersion;
        private ViewSourceContextType _contextType;
        private string _contextID;

        private View _view;
        private PropertyCollection _properties;
        private FieldCollection _fields;

        private Source() { }

        internal Source(View view)
        {
            // A source must always have a view; a null view throws ArgumentNullException.
            if (view == null) throw new ArgumentNullException(SR.GetString("ErrorArgumentNull", "view"));
            _view = view;
        }

        public Guid Guid { get { return _guid; } }
        public string Name { get { return _name; } }
        public string SourceID { get { return _sourceID; } }
        public string SourceName { get { return _sourceName; } }
        public string SourceDisplayName { get { return _sourceDisplayName; } }
        public ViewSourceType SourceType { get { return _sourceType; } }
        public int SourceVersion { get { return _sourceVersion; } }
        public ViewSourceContextType ContextType { get { return _contextType; } }
        /// <summary>
        /// Falls back to SourceID when no context id was stored: with a null or empty _contextID,
        /// the result is whatever SourceID holds.
        /// </summary>
        public string ContextID { get { return !String.IsNullOrEmpty(_contextID) ? _contextID : _sourceID; } }
        /// <summary>
        /// True only for sources whose context type is Primary.
        /// </summary>
        public bool IsPrimary { get { return _contextType == ViewSourceContextType.Primary; } }

        public View View { get { return _view; } }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                    _properties = new PropertyCollection();
                return _properties;
            }
        }

        public FieldCollection Fields
        {
            get
            {
                // The collection is given this source as its owner.
                if (_fields == null)
                    _fields = new FieldCollection(this);
                return _fields;
            }
        }

        /// <summary>
        /// The read order differs from the field order: the source type is read before SourceID,
        /// and the context id comes last before the flagged blocks.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _guid = ax.GetGuid();
            _name = ax.GetString();
            _sourceType = (ViewSourceType)ax.GetInt32();
            _sourceID = ax.GetString();
            _sourceName = ax.GetString();
            _sourceDisplayName = ax.GetString();
            _sourceVersion = ax.GetInt32();
            _contextType = (ViewSourceContextType)ax.GetInt32();
            _contextID = ax.GetString();

            // Properties and fields each follow a bool flag. A false flag leaves the field null,
            // and the getters later supply an empty collection.
            bool hasProperties = ax.GetBool();
            if (hasProperties)
            {
                _properties = new PropertyCollection();
                _properties.Load(ax);
            }
            else
            {
                _properties = null;
            }

            bool hasFields = ax.GetBool();
            if (hasFields)
            {
                _fields = new FieldCollection(this);
                _fields.Load(ax);
            }
            else
            {
                _fields = null;
            }
        }
    }
}
