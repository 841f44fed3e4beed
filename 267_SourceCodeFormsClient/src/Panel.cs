using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a form panel.
    /// </summary>
    public sealed class Panel : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        #region Declarations

        private Guid _guid;
        private PanelLayout _layout;
        private string _name;
        private string _displayName;
        private Control _control;
        private Form _form;
        private AreaCollection _areas;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Panel class.
        /// </summary>
        private Panel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Panel class.
        /// </summary>
        internal Panel(Form form)
        {
            _form = form;
        }

        #endregion
        #region IClientObject Properties

        /// <summary>
        /// Gets the global unique identifier of the form panel.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the type of panel layout to be used.
        /// </summary>
        public PanelLayout Layout
        {
            get { return _layout; }
        }

        /// <summary>
        /// Gets the internal name of the form panel.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the internal display name of the form panel.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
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
                    Form form = Form;
                    if (form != null)
                        _control = form.Controls[_guid];
                    if (_control == null)
                        _control = new Control(form, GetType().Name);
                }
                // Only thrown when the panel has no form.
                if (_control == null)
                    throw new InvalidOperationException(SR.GetString(SR.ErrorLinkedControlCouldNotBeFoundInContainer, GetType().Name, Guid));
                return _control;
            }
        }

        /// <summary>
        /// Gets the form the form panel belongs to.
        /// </summary>
        public Form Form
        {
            get { return _form; }
        }

        /// <summary>
        /// Gets the areas embedded in the panel.
        /// </summary>
        public AreaCollection Areas
        {
            get
            {
                if (_areas == null)
                    _areas = new AreaCollection(this);
                return _areas;
            }
        }

        /// <summary>
        /// Gets the panel permissions.
        /// </summary>
        [System.Obsolete]
        public PanelPermissions Permissions
        {
            get { return PanelPermissions.None; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Loads a form panel from a stream.
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The read order must match the writer; the areas block is optional and guarded by a
            // flag.
            _guid = ax.GetGuid();
            _layout = (PanelLayout)ax.GetInt32();
            _name = ax.GetString();
            _displayName = ax.GetString();
            if (ax.GetBool())
            {
                _areas = new AreaCollection(this);
                _areas.Load(ax);
            }
            else _areas = null;
        }

        #endregion
    }
}
