using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using SourceCode.Forms.Client.Caching;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Client.Styling;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a client form.
    /// </summary>
    [DebuggerDisplay("Name={Name}, Guid={Guid}")]
    public sealed class Form : IClientObject, IClientObjectWithGuid, IClientObjectWithName, IControlContainer
    {
        #region Declarations

        /// <summary>
        /// All collections are built lazily on access, except where Load replaces or clears them.
        /// </summary>
        private FormParameterCollection _parameters;
        private PanelCollection _panels;
        private EventCollection _events;
        private bool _viewsLoaded;
        private ViewCollection _views;
        private ViewInstanceCollection _viewInstances;
        private ControlExpressionCollection _expressions;
        private ControlCollection _controls;
        private ValidationGroupCollection _validationGroups;
        private Control _control;
        private TranslationCollection _translations;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Form class.
        /// </summary>
        internal Form(string platform)
        {
            Platform = platform;
        }

        #endregion
        #region IClientObject Properties

        /// <summary>
        /// Gets the global unique identifier of the form.
        /// </summary>
        public Guid Guid
        {
            get;
            internal set;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the form type.
        /// </summary>
        public FormType Type
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the form layout.
        /// </summary>
        public FormLayout Layout
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the form theme guid reference.
        /// </summary>
        internal Guid ThemeGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the form theme.
        /// </summary>
        public Theme Theme
        {
            // Resolved from the guid on every access; nothing is cached on the form.
            get { return Theme.Get(ThemeGuid); }
        }

        public string Name
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the internal display name of the form.
        /// </summary>
        public string DisplayName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the form description.
        /// </summary>
        public string Description
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the information of the user who created the form.
        /// </summary>
        public string CreatedBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the date and time the form was created.
        /// </summary>
        public DateTime CreatedDate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the information of the user who last modified the form.
        /// </summary>
        public string ModifiedBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the date and time the form was last modified.
        /// </summary>
        public DateTime ModifiedDate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets a bool determining if the form is checked out.
        /// </summary>
        public bool IsCheckedOut
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the information of the user who checked out the form.
        /// </summary>
        public string CheckedOutBy
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the form version.
        /// </summary>
        public int Version
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the form render version.
        /// </summary>
        public int RenderVersion
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets flags associated with the form.
        /// </summary>
        internal FormFlags Flags
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a bool determining if the form is a system form.
        /// </summary>
        public bool IsSystem
        {
            // Each flag test requires all the bits of that flag to be set.
            get { return (Flags & FormFlags.IsSystem) == FormFlags.IsSystem; }
        }

        /// <summary>
        /// Gets a bool determining if the form is an internal, the internal can not be invoked directly.
        /// </summary>
        public bool IsInternal
        {
            get { return (Flags & FormFlags.IsInternal) == FormFlags.IsInternal; }
        }

        /// <summary>
        /// Gets a bool determining if the form is an anonymous.
        /// </summary>
        public bool IsAnonymous
        {
            get { return (Flags & FormFlags.IsAnonymous) == FormFlags.IsAnonymous; }
        }

        /// <summary>
        /// Gets a bool determining if the form is an application form.
        /// </summary>
        public bool IsApplication
        {
            get { return (Flags & FormFlags.IsApplication) == FormFlags.IsApplication; }
        }

        /// <summary>
        /// Gets a bool determining if the form is an offline form.
        /// </summary>
        public bool IsOffline
        {
            get { return (Flags & FormFlags.IsOffline) == FormFlags.IsOffline; }
        }

        internal bool IsGenerated
        {
            get { return (Flags & FormFlags.IsGenerated) == FormFlags.IsGenerated; }
        }

        internal bool IsUserModified
        {
            get { return (Flags & FormFlags.IsUserModified) == FormFlags.IsUserModified; }
        }

        #endregion
        #region Public Properties: Collections

        /// <summary>
        /// Gets the properties of the form.
        /// </summary>
        public PropertyCollection Properties
        {
            get { return Control.Properties; }
        }

        /// <summary>
        /// Gets the current user's settings for the form.
        /// </summary>
        [Obsolete("Rather use the SourceCode.Forms.Client.FormsClient.GetUserSettings method")]
        public SettingCollection Settings
        {
            // Returns a new collection on every call that has not been loaded, and it uses the
            // Form setting type with the form guid, as Load does.
            get { return new SettingCollection(SettingType.Form, Guid); }
        }

        /// <summary>
        /// Gets the styles of the form.
        /// </summary>
        public StyleCollection Styles
        {
            get { return Control.Styles; }
        }

        /// <summary>
        /// Gets all the form parameters of the form.
        /// </summary>
        public FormParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                    _parameters = new FormParameterCollection(this);
                return _parameters;
            }
        }

        /// <summary>
        /// Gets the control expressions defined on the form.
        /// </summary>
        public ControlExpressionCollection Expressions
        {
            get
            {
                if (_expressions == null)
                    _expressions = new ControlExpressionCollection(this);
                return _expressions;
            }
        }

        /// <summary>
        /// Gets the static events defined on the form.
        /// </summary>
        public EventCollection Events
        {
            get
            {
                if (_events == null)
                    _events = new EventCollection(this);
                return _events;
            }
        }

        /// <summary>
        /// Gets the panels displayed on the form.
        /// </summary>
        public PanelCollection Panels
        {
            get
            {
                if (_panels == null)
                    _panels = new PanelCollection(this);
                return _panels;
            }
        }

        /// <summary>
        /// Gets all the embedded controls of the form.
        /// </summary>
        public ControlCollection Controls
        {
            get
            {
                if (_controls == null)
                    _controls = new ControlCollection(this);
                return _controls;
            }
        }

        /// <summary>
        /// Gets the view platform the form was generated for.
        /// </summary>
        public string Platform
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the views that the form uses.
        /// </summary>
        internal ViewCollection Views
        {
            // Internal; filled only when the archive carries view data.
            get
            {
                if (_views == null)
                    _views = new ViewCollection();
                return _views;
            }
        }

        /// <summary>
        /// Gets the collection of runtime view instances bound to view panel group items.
        /// </summary>
        public ViewInstanceCollection ViewInstances
        {
            get
            {
                if (_viewInstances == null)
                    _viewInstances = new ViewInstanceCollection();
                return _viewInstances;
            }
        }

        /// <summary>
        /// Gets the form permissions.
        /// </summary>
        [Obsolete]
        public FormPermissions Permissions
        {
            get { return FormPermissions.None; }
        }

        /// <summary>
        /// Gets all the validation groups defined on the form.
        /// </summary>
        public ValidationGroupCollection ValidationGroups
        {
            get
            {
                if (_validationGroups == null)
                    _validationGroups = new ValidationGroupCollection(this);
                return _validationGroups;
            }
        }

        /// <summary>
        /// Gets the form control.
        /// </summary>
        public Control Control
        {
            get
            {
                if (_control == null)
                    _control = Controls[Guid];
                if (_control == null)
                    _control = new Control(this, GetType().Name);
                if (_control == null)
                    throw new InvalidOperationException(SR.GetString(SR.ErrorLinkedControlCouldNotBeFoundInContainer, GetType().Name, Guid));
                return _control;
            }
        }

        /// <summary>
        /// Gets a value that indicates the generation of the form.
        /// </summary>
        public CreationMethod CreationMethod
        {
            get
            {
                return Global.GetCreationMethod(IsGenerated, IsUserModified);
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Links all client objects together after a form has loaded its state/resources.
        /// </summary>
        internal void LinkObjects()
        {
            // Without loaded views no item can resolve its view, so the instance list is kept as
            // it was.
            if (_viewsLoaded)
            {
                // Rebuilt from scratch each call, so calling it again does not duplicate
                // instances.
                _viewInstances = new ViewInstanceCollection();
                foreach (Panel panel in Panels)
                {
                    foreach (Area area in panel.Areas)
                    {
                        foreach (AreaItem item in area.Items)
                        {
                            // One instance per item that points to a view that was found; items
                            // with an empty guid or a missing view are skipped.
                            if (!item.ViewGuid.Equals(Guid.Empty) && item.View != null)
                            {
                                ViewInstance instance = new ViewInstance(this, item);
                                _viewInstances.Add(instance);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the object using the specifed stream, should not be used or overridden unless you know what you're doing ;)
        /// </summary>
        /// <param name="ax">ArchiveX</param>
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The read order here defines the archive layout; every flagged block below must be
            // read in the same order it was written.
            Guid = ax.GetGuid();
            Type = (FormType)ax.GetInt32();
            Layout = (FormLayout)ax.GetInt32();
            ThemeGuid = ax.GetGuid();
            Name = ax.GetString();
            DisplayName = ax.GetString();
            Description = ax.GetString();
            CreatedBy = ax.GetString();
            // Dates are stored as values that are converted to local time on load.
            CreatedDate = ax.GetDateTime().ToLocalTime();
            ModifiedBy = ax.GetString();
            ModifiedDate = ax.GetDateTime().ToLocalTime();
            Flags = (FormFlags)ax.GetInt32();
            Version = ax.GetInt32();
            IsCheckedOut = ax.GetBool();
            // The name of whoever checked out the form is present only when the flag is set;
            // reading it otherwise would shift the stream.
            if (IsCheckedOut)
                CheckedOutBy = ax.GetString();
            else CheckedOutBy = null;
            RenderVersion = ax.GetInt32();

            // Settings are not kept on the form but placed in the shared cache.
            if (ax.GetBool())
            {
                SettingCollection settings = new SettingCollection(SettingType.Form, Guid);
                settings.Load(ax);
                Cache.SetUserSettings(settings);
            }

            // Each optional section is a flag then its data; a false flag clears the section, and
            // it is rebuilt empty on next access.
            if (ax.GetBool())
            {
                _parameters = new FormParameterCollection(this);
                _parameters.Load(ax);
            }
            else _parameters = null;

            if (ax.GetBool())
            {
                _expressions = new ControlExpressionCollection(this);
                _expressions.Load(ax);
            }
            else _expressions = null;

            // Controls load before panels so the lazy control lookups of panels, areas and items
            // can find them.
            if (ax.GetBool())
            {
                _controls = new ControlCollection(this);
                _controls.Load(ax);
            }
            else _controls = null;

            if (ax.GetBool())
            {
                _panels = new PanelCollection(this);
                _panels.Load(ax);
            }
            else _panels = null;

            if (ax.GetBool())
            {
                _events = new EventCollection(this);
                _events.Load(ax);
            }
            else _events = null;

            if (ax.GetBool())
            {
                _validationGroups = new ValidationGroupCollection(this);
                _validationGroups.Load(ax);
            }
            else _validationGroups = null;

            if (ax.GetBool())
            {
                _translations = new TranslationCollection();
                _translations.Load(ax);
            }
            else _translations = null;

            // Views come last and are read for this form's platform.
            _viewsLoaded = ax.GetBool();
            if (_viewsLoaded)
            {
                _views = new ViewCollection();
                _views.Load(ax, Platform);
            }
            else _views = null;

            // Linking must follow the views, since item views are resolved against them.
            LinkObjects();
        }

        #endregion

        /// <summary>
        /// The interface hands back the same lazily created collection as the public property.
        /// </summary>
        ControlCollection IControlContainer.Controls
        {
            get { return Controls; }
        }
    }
}
