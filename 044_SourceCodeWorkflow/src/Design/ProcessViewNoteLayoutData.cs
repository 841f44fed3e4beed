/*
 * Stores one note shown on a process view: its name, the K2Object string it is attached to, its
 * text, location, size and visibility. OnSave writes only values that differ from the empty or
 * default state. OnLoad reads them straight into the fields, so loading raises no change
 * notifications, although the public setters do. Clone copies the note and, when the object whose
 * GUID is the note's Name was cloned in the same operation, gives the copy that object's new GUID.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ProcessViewNoteLayoutData : PersistableContainerObject
    {
        /// <summary>
        /// Defaults shared by all notes; the constructor copies them into each instance's own
        /// fields.
        /// </summary>
        public static readonly Size DefaultSize = new Size(200, 100);
        public static readonly Point DefaultLocation = new Point(10, 10);

        #region Fields

        private String _name;
        private String _k2Object;
        private Point _location;
        private Size _size;
        private String _text;
        private Boolean _visible;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessViewNoteLayoutData"/> class.
        /// </summary>
        public ProcessViewNoteLayoutData()
        {
            _location = new Point(
                DefaultLocation.X,
                DefaultLocation.Y);

            _size = new Size(
                DefaultSize.Width,
                DefaultSize.Height);

            _visible = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessViewNoteLayoutData"/> class.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="parentObject">The parent object.</param>
        internal ProcessViewNoteLayoutData(String guid, String parentObject) : this()
        {
            // Both values are stored as given, without checks, and Clone later expects the name to
            // parse as a GUID.
            _name = guid;
            _k2Object = parentObject;
        }

        #endregion

        #region PersistableObject Members
        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Fields are set directly here, so unlike the setters no change notifications are
            // raised during load.
            base.OnLoad(content);

            if (content.HasProperty("Name"))
            {
                _name = content.GetPropertyAsString("Name");
            }

            if (content.HasProperty("K2Object"))
            {
                _k2Object = content.GetPropertyAsString("K2Object");
            }

            if (content.HasProperty("Text"))
            {
                _text = content.GetPropertyAsString("Text");
            }

            if (content.HasProperty("Visible"))
            {
                _visible = content.GetPropertyAsBoolean("Visible");
            }

            // Location and size each load as a pair; when a pair is absent, the constructor
            // defaults of (10, 10) and 200×100 stay.
            if (content.HasProperty("LocationX") || content.HasProperty("LocationY"))
            {
                _location.X = content.GetPropertyAsInteger("LocationX");
                _location.Y = content.GetPropertyAsInteger("LocationY");
            }

            if (content.HasProperty("SizeWidth") || content.HasProperty("SizeHeight"))
            {
                _size.Width = content.GetPropertyAsInteger("SizeWidth");
                _size.Height = content.GetPropertyAsInteger("SizeHeight");
            }
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!String.IsNullOrEmpty(_name))
            {
                content.SetProperty("Name", _name);
            }

            if (!String.IsNullOrEmpty(_k2Object))
            {
                content.SetProperty("K2Object", _k2Object);
            }

            if (!String.IsNullOrEmpty(_text))
            {
                content.SetProperty("Text", _text);
            }

            // Only (0, 0) counts as empty, so the default location (10, 10) is still written.
            if (!this._location.IsEmpty)
            {
                content.SetProperty("LocationX", this._location.X);
                content.SetProperty("LocationY", this._location.Y);
            }

            // A size equal to 200×100 is left out and reloads as that default; for example,
            // 300×100 writes SizeWidth 300 and SizeHeight 100.
            if (!this._size.Equals(DefaultSize))
            {
                content.SetProperty("SizeWidth", this._size.Width);
                content.SetProperty("SizeHeight", this._size.Height);
            }

            // Only a hidden note stores Visible, as false; a missing entry means the note is
            // visible.
            if (!this._visible)
            {
                content.SetProperty("Visible", this._visible);
            }
        }
        #endregion

        #region PersistableContainerObject Members

        public override T Clone<T>()
        {
            ProcessViewNoteLayoutData noteData = base.Clone<ProcessViewNoteLayoutData>();

            // Throws if the name is null or is not a GUID string.
            Guid guid = new Guid(_name);

            // When the named object was cloned too, the copy takes its new GUID in braced "B" form
            // through the Name setter; otherwise the original name is copied as it is.
            if (base.HasObjectBeenCloned(guid))
            {
                K2Object newK2Object = base.GetClonedInstance<K2Object>(guid);
                noteData.Name = newK2Object.Guid.ToString("B");
            }
            else
            {
                noteData._name = this._name;
            }

            // The attached-object string is copied unchanged, even when Name was remapped above.
            noteData._k2Object = this.K2Object;
            noteData._text = Text;
            noteData._location = _location;
            noteData._size = _size;
            noteData._visible = this._visible;

            return noteData as T;
        }
        #endregion

        #region Disposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // Only the string references are dropped; location, size and visibility are value
            // fields and keep their values.
            _k2Object = null;
            _name = null;
            _text = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProcessViewNoteLayoutData"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean Visible
        {
            // The Hidden attribute only affects designer serialization; OnSave still writes
            // Visible when it is false.
            get
            {
                return this._visible;
            }
            set
            {
                OnNotifyPropertyChanged("Visible", ref _visible, value);
            }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public Point Location
        {
            get { return _location; }
            set
            {
                OnNotifyPropertyChanged("Location", ref _location, value);
            }
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                OnNotifyPropertyChanged("Size", ref _size, value);
            }
        }

        /// <summary>
        /// Gets or sets the parent view.
        /// </summary>
        /// <value>The parent view.</value>
        public ProcessView ParentView
        {  
            // Direct cast: a container that is not a ProcessView raises InvalidCastException,
            // while a null container returns null.
            get { return (ProcessView)Container; }
            set { Container = value; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the K2 object.
        /// </summary>
        /// <value>The K2 object.</value>
        public String K2Object
        {
            get { return _k2Object; }
            set { OnNotifyPropertyChanged("K2Object", ref _k2Object, value); }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public String Text
        {
            get { return _text; }
            set { OnNotifyPropertyChanged("Text", ref _text, value); }
        }

        /// <summary>
        /// The collection this note is kept in: the parent view's NotesLayoutData, or null when
        /// there is no parent view.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return ParentView != null ? ParentView.NotesLayoutData : null; }
        }
        #endregion
    }
}
