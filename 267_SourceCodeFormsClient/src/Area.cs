using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represent a form panel area.
    /// </summary>
    public sealed class Area : IClientObjectWithGuid
    {
        #region Declarations

        private Guid _guid;
        private int _size;
        private Panel _panel;
        private Control _control;
        private AreaItemCollection _items;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Area class.
        /// </summary>
        private Area()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Area class.
        /// </summary>
        internal Area(Panel panel)
        {
            _panel = panel;
            // An area that is never loaded reports a size of 1.
            _size = 1;
        }

        #endregion
        #region IClientObject Properties

        /// <summary>
        /// Gets the global unique identifier of the form panel area.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the size of the area inside the panel.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Gets the parent panel.
        /// </summary>
        public Panel Panel
        {
            get { return _panel; }
        }

        /// <summary>
        /// Gets a reference to the underlying Control object.
        /// </summary>
        public Control Control
        {
            get
            {
                if (_control == null)
                {
                    Panel panel = Panel;
                    if (panel != null)
                    {
                        Form form = panel.Form;
                        if (form != null)
                            _control = form.Controls[_guid];
                        if (_control == null)
                            _control = new Control(form, GetType().Name);
                    }
                }
                // Only thrown when the area has no panel.
                if (_control == null)
                    throw new InvalidOperationException(SR.GetString(SR.ErrorLinkedControlCouldNotBeFoundInContainer, GetType().Name, Guid));
                return _control;
            }
        }

        /// <summary>
        /// Gets the panel items homed in the panel area.
        /// </summary>
        public AreaItemCollection Items
        {
            get
            {
                if (_items == null)
                    _items = new AreaItemCollection(this);
                return _items;
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Loads a panel area from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            _guid = ax.GetGuid();
            _size = ax.GetInt32();
            // When the flag is false, items are cleared and come back empty on next access.
            if (ax.GetBool())
            {
                _items = new AreaItemCollection(this);
                _items.Load(ax);
            }
            else _items = null;
        }

        #endregion
    }
}
