/*
 * Models one item of a form area and keeps it in two formats. OnLoad and OnSave move its values
 * through the framework's serialization info by property name, while ReadXml and WriteXml use an
 * XML layout in which scalar values are attributes and the name, display name and canvas are child
 * elements. Both writers leave out defaults, such as an empty view Guid, a size of 1 or a false
 * IsHidden, and both readers leave a field untouched when its value is absent, so defaults survive
 * a round trip. Clone and Dispose take the nested canvas along with the item.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// An item in an area of a form panel: either a view instance (ViewGuid set) or a canvas of its own.
    /// Its Guid is that of the control standing for it in the form.
    /// </summary>
    public sealed class AreaItem : BaseControlObject
    {
        internal const string COLLECTION_NODE_NAME = "Items";
        internal const string ITEM_NODE_NAME = "Item";

        private Guid _viewGuid;
        private string _viewName;
        private string _viewDisplayName;
        private int _viewVersion;
        /// <summary>
        /// 1 is the default size: both writers leave it out, and both readers then keep 1.
        /// </summary>
        private int _size = 1;
        private bool _isHidden;
        private string _name;
        private string _displayName;
        private Canvas _canvas;

        public AreaItem()
        {
        }

        /// <summary>
        /// Creates an item that shows the view with the given Guid.
        /// </summary>
        public AreaItem(Guid viewGuid)
        {
            // Only the Guid is set; the view name, display name and version stay unset until they
            // are assigned or loaded.
            _viewGuid = viewGuid;
        }

        /// <summary>
        /// Creates an item that shows the given view.
        /// </summary>
        public AreaItem(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // The view's version is not copied, so ViewVersion stays 0 and is not written.
            _viewGuid = view.Guid;
            _viewName = view.Name;
            _viewDisplayName = view.DisplayName;
        }

        public Guid ViewGuid
        {
            get { return _viewGuid; }
            set { OnNotifyPropertyChanged("ViewGuid", ref _viewGuid, value); }
        }

        public string ViewName
        {
            get { return _viewName; }
            set { OnNotifyPropertyChanged("ViewName", ref _viewName, value); }
        }

        public string ViewDisplayName
        {
            get { return _viewDisplayName; }
            set { OnNotifyPropertyChanged("ViewDisplayName", ref _viewDisplayName, value); }
        }

        public int ViewVersion
        {
            get { return _viewVersion; }
            set { OnNotifyPropertyChanged("ViewVersion", ref _viewVersion, value); }
        }

        public int Size
        {
            get { return _size; }
            set { OnNotifyPropertyChanged("Size", ref _size, value); }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { OnNotifyPropertyChanged("IsHidden", ref _isHidden, value); }
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { OnNotifyPropertyChanged("DisplayName", ref _displayName, value); }
        }

        public Canvas Canvas
        {
            get { return _canvas; }
            set { OnNotifyPropertyChanged("Canvas", ref _canvas, value); }
        }

        public Area Area
        {
            // Null when the item is not contained in an Area.
            get { return Container as Area; }
        }

        protected override IEnumerable ContainedList
        {
            // The owning area's item list, or null while the item has no Area container.
            get { return Area != null ? Area.Items : null; }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Each value is assigned only when its key is present, and it goes through the public
            // setter and so through OnNotifyPropertyChanged; here the view Guid key is "ViewGuid",
            // not the XML attribute name "ViewID".
            if (content.HasProperty("ViewGuid")) ViewGuid = content.GetPropertyAsGuid("ViewGuid");
            if (content.HasProperty("ViewName")) ViewName = content.GetPropertyAsString("ViewName");
            if (content.HasProperty("ViewDisplayName")) ViewDisplayName = content.GetPropertyAsString("ViewDisplayName");
            if (content.HasProperty("ViewVersion")) ViewVersion = content.GetPropertyAsInteger("ViewVersion");
            if (content.HasProperty("Size")) Size = content.GetPropertyAsInteger("Size");
            if (content.HasProperty("IsHidden")) IsHidden = content.GetPropertyAsBoolean("IsHidden");
            if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("DisplayName")) DisplayName = content.GetPropertyAsString("DisplayName");
            if (content.HasProperty("Canvas")) Canvas = (Canvas)content.GetPropertyAsPersistableObject("Canvas");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Only null counts as unset here, so an empty name is saved, whereas WriteXml also
            // drops empty strings; a ViewVersion of 0 or less is never saved.
            if (_viewGuid != Guid.Empty) content.SetProperty("ViewGuid", _viewGuid);
            if (_viewName != null) content.SetProperty("ViewName", _viewName);
            if (_viewDisplayName != null) content.SetProperty("ViewDisplayName", _viewDisplayName);
            if (_viewVersion > 0) content.SetProperty("ViewVersion", _viewVersion);
            if (_size != 1) content.SetProperty("Size", _size);
            if (_isHidden) content.SetProperty("IsHidden", true);
            if (_name != null) content.SetProperty("Name", _name);
            if (_displayName != null) content.SetProperty("DisplayName", _displayName);
            if (_canvas != null) content.SetProperty("Canvas", _canvas);
        }

        /// <summary>
        /// Expects the reader on the item's element and leaves it after the matching end tag.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
            if (reader == null) throw new ArgumentNullException("reader");

            // Attributes set the fields directly, without the property setters; any attribute this
            // switch does not know goes to the base's ReadXmlAttribute.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        // ID feeds ControlGuid, matching WriteXml, which writes the item's Guid
                        // under ID; a malformed Guid or number throws FormatException.
                        case "ID": ControlGuid = new Guid(reader.Value); break;
                        // WriteXml writes "True", which XmlConvert.ToBoolean rejects because it
                        // accepts only lowercase true/false or 1/0; lowercasing turns it into
                        // "true".
                        case "IsHidden": _isHidden = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); break;
                        case "ViewID": _viewGuid = new Guid(reader.Value); break;
                        case "ViewName": _viewName = reader.Value; break;
                        case "ViewDisplayName": _viewDisplayName = reader.Value; break;
                        case "ViewVersion": _viewVersion = int.Parse(reader.Value, CultureInfo.InvariantCulture); break;
                        case "Size": _size = int.Parse(reader.Value, CultureInfo.InvariantCulture); break;
                        default: ReadXmlAttribute(reader); break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves the reader from the last attribute back to the element so that
                // ReadStartElement can consume it.
                reader.MoveToElement();
            }

            string elementName = reader.Name;
            // Read before ReadStartElement moves past the element; for an empty Item element the
            // method returns at once with no children read.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;

            // Each branch consumes its whole child element, and whitespace nodes, whose name is
            // empty, fall to Skip, so the loop always advances until it reaches the item's own end
            // tag.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "Name": _name = reader.ReadElementString(); break;
                    case "DisplayName": _displayName = reader.ReadElementString(); break;
                    case "Canvas":
                        // The canvas gets this item as its parent and is read in flow layout, the
                        // same layout WriteXml uses.
                        var canvas = new Canvas(this);
                        canvas.ReadXml(reader, LayoutType.Flow);
                        Canvas = canvas;
                        break;
                    default: reader.Skip(); break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the item's attributes and content; the caller writes its element. The canvas is
        /// written only for an item that shows no view.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);
            if (writer == null) throw new ArgumentNullException("writer");

            // All attributes must come before the first child element, because XmlWriter throws
            // once element content has started; that is why the base's WriteXmlAttributes runs
            // before Name is written.
            writer.WriteAttributeString("ID", Guid.ToString());
            // bool.ToString gives "True", which ReadXml lowercases before parsing.
            if (_isHidden) writer.WriteAttributeString("IsHidden", _isHidden.ToString());
            if (_viewGuid != Guid.Empty) writer.WriteAttributeString("ViewID", _viewGuid.ToString());
            if (_viewVersion > 0) writer.WriteAttributeString("ViewVersion", _viewVersion.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(_viewName)) writer.WriteAttributeString("ViewName", _viewName);
            if (!string.IsNullOrEmpty(_viewDisplayName)) writer.WriteAttributeString("ViewDisplayName", _viewDisplayName);
            if (_size != 1) writer.WriteAttributeString("Size", _size.ToString(CultureInfo.InvariantCulture));
            WriteXmlAttributes(writer);

            if (!string.IsNullOrEmpty(_name)) writer.WriteElementString("Name", _name);
            if (!string.IsNullOrEmpty(_displayName)) writer.WriteElementString("DisplayName", _displayName);
            // An item that has a view Guid loses its canvas in XML, although OnSave still keeps
            // it.
            if (_canvas != null && _viewGuid == Guid.Empty)
            {
                writer.WriteStartElement("Canvas");
                _canvas.WriteXml(writer, LayoutType.Flow);
                writer.WriteEndElement();
            }
        }

        protected override ValidationErrorCollection Validate()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().FullName);

            var errors = base.Validate();
            // The base errors come first; an empty Guid adds one error that names this item.
            if (Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationAreaItemGuidNullOrEmpty, false, this, "ValidationAreaItemGuidNullOrEmpty"));
            return errors;
        }

        internal override void UpdateClonedGuids()
        {
            // The item's own Guid is handled in Clone; only the canvas is passed this call.
            if (_canvas != null)
                _canvas.UpdateClonedGuids();
        }

        /// <summary>
        /// Like an area, the item's Guid is swapped for a new one while the base clone runs and is put
        /// back from ControlGuid; the copy takes the Guid of its control's copy.
        /// </summary>
        public override T Clone<T>()
        {
            // The steps run in this order: a fresh Guid, the base clone, the field copies, the
            // copy's control Guid taken from this item's ControlGuid, a separate canvas copy, and
            // finally this item's Guid restored.
            Guid = Guid.NewGuid();
            var clone = base.Clone<AreaItem>();
            clone._viewGuid = _viewGuid;
            clone._viewName = _viewName;
            clone._viewDisplayName = _viewDisplayName;
            clone._viewVersion = _viewVersion;
            clone._size = _size;
            clone._isHidden = _isHidden;
            clone._name = _name;
            clone._displayName = _displayName;
            clone.SetClonedControlGuid(ControlGuid);
            if (_canvas != null)
                clone.Canvas = _canvas.Clone<Canvas>();

            Guid = ControlGuid;
            // as returns null when T is neither AreaItem nor a type AreaItem derives from.
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Runs once: the canvas is disposed only on an explicit dispose, the reference is
            // cleared either way, and the base always runs.
            if (!IsDisposed)
            {
                if (disposing && _canvas != null)
                    _canvas.Dispose();
                _canvas = null;
            }
            base.Dispose(disposing);
        }
    }
}
