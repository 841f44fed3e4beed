namespace SourceCode.Workflow.Design.SharePoint.ListsAndLibraries
{
	using System.Net;

	using SourceCode.Configuration;
	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;

	/// <summary>
	/// The wizard definition that holds the information for the List and Library Wizard.
	/// </summary>
	[K2Image(typeof(ListAndLibraryEventIcon))]
	public class ListAndLibraryWizardDefinition : WizardDefinition
	{
		#region Private Fields

		/// <summary>
		/// Defaults to the enum's zero value until set or loaded; it is always written on save, so
		/// a reload restores it even when no other field was set.
		/// </summary>
		private ActionTypes _selectedAction;
		private IWizardHostService _wizHostServ;
		/// <summary>
		/// Kept in memory only: it is never saved, loaded or cloned, so a reloaded or cloned
		/// definition starts with an empty cache.
		/// </summary>
		private CredentialCache _credCache;
		private K2Field _designTimeSiteURL;
		private K2Field _designTimeListName;
		private K2Field _designTimeContentType;
		private K2Field _eventName;
		/// <summary>
		/// Backs SelectedListName; the initial text stays until the property is set, and it is
		/// never saved or cloned, so a reload or clone returns to this text.
		/// </summary>
		private string _selectedListType = "Browser not used";

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ListAndLibraryWizardDefinition"/> class.
		/// </summary>
		public ListAndLibraryWizardDefinition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListAndLibraryWizardDefinition"/> class.
		/// </summary>
		/// <param name="registeredWizard">The registered wizard.</param>
		public ListAndLibraryWizardDefinition(WizardElement registeredWizard)
			: base(registeredWizard)
		{
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the selected action in the State Page
		/// </summary>
		/// <value>The selected action.</value>
		public ActionTypes SelectedAction
		{
			get { return _selectedAction; }
			set { _selectedAction = value; }
		}

		/// <summary>
		/// Gets or sets the instance of the designer services.
		/// </summary>
		/// <value>The wiz host serv.</value>
		public IWizardHostService WizHostServ
		{
			get { return _wizHostServ; }
			set { _wizHostServ = value; }
		}

		/// <summary>
		/// Gets or sets a collection with the site URL Login, password and Domain information
		/// </summary>
		/// <value>The cred cache.</value>
		public CredentialCache CredCache
		{
			// Created on first read, so callers never get null, even after Dispose or after null
			// was assigned.
			get
			{
				if (_credCache == null)
					_credCache = new CredentialCache();
				return _credCache;
			}
			set { _credCache = value; }
		}

		/// <summary>
		/// Gets or sets the name of the list fetched from the drop-down list
		/// </summary>
		/// <value>Name of the selected list.</value>
		public string SelectedListName
		{
			get { return _selectedListType; }
			set { _selectedListType = value; }
		}

		/// <summary>
		/// Gets or sets the design time site URL.
		/// </summary>
		/// <value>The design time site URL.</value>
		public K2Field DesignTimeSiteURL
		{
			get
			{
				// Goes through the setter rather than the field so the new field is raised as a
				// property change like any other assignment.
				if (_designTimeSiteURL == null)
					DesignTimeSiteURL = new K2Field(this);
				// A read never returns null, so reading this property alone can add an empty field
				// that then exists on the instance.
				return _designTimeSiteURL;
			}
			set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
		}

		/// <summary>
		/// Gets or sets the name of the design time list.
		/// </summary>
		/// <value>The name of the design time list.</value>
		public K2Field DesignTimeListName
		{
			get
			{
				if (_designTimeListName == null)
					DesignTimeListName = new K2Field(this);
				return _designTimeListName;
			}
			set { OnNotifyPropertyChanged("DesignTimeListName", ref _designTimeListName, value); }
		}

		/// <summary>
		/// Gets or sets the design time content type.
		/// </summary>
		/// <value>The design time content type.</value>
		public K2Field DesignTimeContentType
		{
			get
			{
				if (_designTimeContentType == null)
					DesignTimeContentType = new K2Field(this);
				return _designTimeContentType;
			}
			set { OnNotifyPropertyChanged("DesignTimeContentType", ref _designTimeContentType, value); }
		}

		/// <summary>
		/// Gets or sets the name of the event.
		/// </summary>
		/// <value>The name of the event.</value>
		public K2Field EventName
		{
			get
			{
				if (_eventName == null)
					EventName = new K2Field(this);
				return _eventName;
			}
			set { OnNotifyPropertyChanged("EventName", ref _eventName, value); }
		}
		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Initializes the saving.
		/// </summary>
		/// <param name="content">The content.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			// The base state is written first and these keys sit beside it in the same content.
			base.OnSave(content);

			// The stored key names here must stay as they are, spelling included, because OnLoad
			// looks them up by the same text; renaming one makes older saved workflows lose that
			// value.
			content.SetProperty("SelectedAction", _selectedAction);
			// Null or empty fields are not written, so on load the key is absent and the getter
			// builds an empty field again.
			if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
				content.SetProperty("DesgnTimeSiteURL", _designTimeSiteURL);
			if (!K2Field.IsNullOrEmpty(_designTimeListName))
				content.SetProperty("DesgnTimeList", _designTimeListName);
			if (!K2Field.IsNullOrEmpty(_designTimeContentType))
				content.SetProperty("DesgnTimeContentType", _designTimeContentType);
			if (!K2Field.IsNullOrEmpty(_eventName))
				content.SetProperty("EventName", _eventName);
		}

		/// <summary>
		/// Initializes the opening.
		/// </summary>
		/// <param name="content">The content.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Each key is optional, so content saved without a field leaves that property as it
			// was before the load.
			if (content.HasProperty("SelectedAction"))
				SelectedAction = (ActionTypes)content.GetPropertyAsEnum("SelectedAction", typeof(ActionTypes));
			if (content.HasProperty("DesgnTimeSiteURL"))
				DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesgnTimeSiteURL");
			if (content.HasProperty("DesgnTimeList"))
				DesignTimeListName = (K2Field)content.GetPropertyAsPersistableObject("DesgnTimeList");
			if (content.HasProperty("DesgnTimeContentType"))
				DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesgnTimeContentType");
			if (content.HasProperty("EventName"))
				EventName = (K2Field)content.GetPropertyAsPersistableObject("EventName");
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			// The base clone is done first; the fields below are then set on it with their own
			// copies so the two definitions never share a field.
			ListAndLibraryWizardDefinition wizardDefinition = base.Clone<ListAndLibraryWizardDefinition>();
			wizardDefinition.SelectedAction = _selectedAction;

			// Empty fields are not copied, so the clone gets an empty field from its getter on
			// first read.
			if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
				wizardDefinition.DesignTimeSiteURL = _designTimeSiteURL.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_designTimeListName))
				wizardDefinition.DesignTimeListName = _designTimeListName.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_designTimeContentType))
				wizardDefinition.DesignTimeContentType = _designTimeContentType.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_eventName))
				wizardDefinition.EventName = _eventName.Clone<K2Field>();
			// Returns null when T is not a type this definition can be cast to.
			return wizardDefinition as T;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Owned fields are disposed only on an explicit Dispose; the references are cleared
			// either way.
			if (disposing)
			{
				if (_designTimeSiteURL != null)
					_designTimeSiteURL.Dispose();
				if (_designTimeListName != null)
					_designTimeListName.Dispose();
				if (_designTimeContentType != null)
					_designTimeContentType.Dispose();
				if (_eventName != null)
					_eventName.Dispose();
			}
			// Clearing the cache means a later read of CredCache builds a new, empty one rather
			// than failing.
			_credCache = null;
			_designTimeSiteURL = null;
			_designTimeListName = null;
			_designTimeContentType = null;
			_eventName = null;
			_wizHostServ = null;
			// The base runs last, after this class has let go of its own fields.
			base.Dispose(disposing);
		}

		#endregion Public Methods
	}
}
