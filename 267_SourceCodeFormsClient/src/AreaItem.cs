using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a panel item.
    /// </summary>
    public sealed class AreaItem : IClientObjectWithGuid
    {
        #region Declarations

        /// <summary>
        /// Also used as the key to find the matching control in the form.
        /// </summary>
        private Guid _guid;
        private Guid _viewGuid;
        private string _viewName;
        private string _viewDisplayName;
        private int _viewVersion;
        private int _size;
        private bool _isHidden;
        private string _name;
        private string _displayName;
        private Canvas _canvas;
        private Area _area;

        /// <summary>
        /// Both are filled lazily on first access and then cached, even if the form changes later.
        /// </summary>
        private View _view;
        private Control _control;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AreaItem class.
        /// </summary>
        private AreaItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AreaItem class.
        /// </summary>
        /// <param name="area">Parent Area</param>
        internal AreaItem(Area area)
        {
            _area = area;
        }

        #endregion
        #region IClientObject Properties

        /// <summary>
        /// Gets the global unique identifier of the item.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the global unique identifier of the view the item points to.
        /// </summary>
        public Guid ViewGuid
        {
            get { return _viewGuid; }
        }

        /// <summary>
        /// Gets the internal name of the view the item points to.
        /// </summary>
        public string ViewName
        {
            get { return _viewName; }
        }

        /// <summary>
        /// Gets the internal display name of the view the item points to.
        /// </summary>
        public string ViewDisplayName
        {
            get { return _viewDisplayName; }
        }

        /// <summary>
        /// Gets the version of the view the item points to.
        /// </summary>
        public int ViewVersion
        {
            get { return _viewVersion; }
        }

        /// <summary>
        /// Gets the size of the area item.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Gets a bool determening if the item is hidden.
        /// </summary>
        public bool IsHidden
        {
            get { return _isHidden; }
        }

        /// <summary>
        /// Gets the internal name of the area item.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the internal display name of the area item.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the canvas information of the panel area item.
        /// </summary>
        public Canvas Canvas
        {
            get { return _canvas; }
        }

        #endregion
        #region Public Properties: Linked

        /// <summary>
        /// Gets the properties of the underlying Control object.
        /// </summary>
        public PropertyCollection Properties
        {
            // Goes through Control, so it can throw when the item has no area and panel.
            get { return Control.Properties; }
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
                    // Lookup goes item to area to panel to form; the cached result is never
                    // refreshed.
                    Area area = Area;
                    if (area != null)
                    {
                        Panel panel = area.Panel;
                        if (panel != null)
                        {
                            Form form = panel.Form;
                            if (form != null)
                                _control = form.Controls[_guid];
                            if (_control == null)
                                _control = new Control(form, GetType().Name);
                        }
                    }
                }
                // Only reached when the item has no area or the area has no panel.
                if (_control == null)
                    throw new InvalidOperationException(SR.GetString(SR.ErrorLinkedControlCouldNotBeFoundInContainer, GetType().Name, Guid));
                return _control;
            }
        }

        /// <summary>
        /// Gets the view the panel group item points to.
        /// </summary>
        public View View
        {
            get
            {
                // An empty view guid means no view, so no lookup is made and null is returned.
                if (_view == null && !_viewGuid.Equals(System.Guid.Empty))
                {
                    Area area = Area;
                    if (area != null)
                    {
                        Panel panel = area.Panel;
                        if (panel != null && panel.Form != null)
                            _view = _area.Panel.Form.Views[_viewGuid];
                    }
                }

                return _view;
            }
        }

        /// <summary>
        /// Gets the parent area.
        /// </summary>
        public Area Area
        {
            get
            {
                return _area;
            }
        }

        #endregion
        #region Internal methods

        /// <summary>
        /// Loads a panel item from a stream.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The read order must match the writer; the canvas block is optional and guarded by a
            // flag.
            _guid = ax.GetGuid();
            _viewGuid = ax.GetGuid();
            _viewName = ax.GetString();
            _viewDisplayName = ax.GetString();
            _viewVersion = ax.GetInt32();
            _size = ax.GetInt32();
            _isHidden = ax.GetBool();
            _name = ax.GetString();
            _displayName = ax.GetString();

            if (ax.GetBool())
            {
                // The canvas gets the owning form when the parents are set, or null otherwise.
                _canvas = new Canvas(Area != null ? ((Area.Panel != null) ? Area.Panel.Form : null) : null);
                _canvas.Load(ax);
            }
        }

        #endregion
    }
}
