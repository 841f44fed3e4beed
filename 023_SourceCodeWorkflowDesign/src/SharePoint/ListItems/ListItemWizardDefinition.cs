/*
 * Holds the design-time state of a list item event wizard: the chosen action and sub-action, item
 * and metadata selections, and a group of K2Field values for source and destination site, list,
 * folder, content type and event name. Each K2Field is created lazily on first read, so its getter
 * never returns null. OnSave persists this state, and OnLoad restores it key by key, accepting
 * alternate key names. Clone copies the same set into a new definition, and Dispose releases the
 * fields and drops every reference the class holds.
 */
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Authoring;
using ActionTypes = SourceCode.Workflow.Common.SharePoint.ListItem.ActionTypes;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	/// <summary>
	/// Event Wizard Definition
	/// </summary>
	[K2Image(typeof(ListItemEventIcon))]
	public class ListItemWizardDefinition : WizardDefinition
	{

		#region "Members"

		private bool _runAdvancedMode;
		private ActionTypes _selectedAction;
		private SubActionTypes _subActionTypes;
		private int _selectedItemID;
		/// <summary>
		/// Starts at -1, and OnLoad puts it back to -1 when no saved value exists.
		/// </summary>
		private int _selectedMetaDataItem = -1;
		private object _currentItem;
		/// <summary>
		/// Backing fields for the lazy K2Field properties; OnSave, Clone and Dispose read these
		/// fields directly, so those methods never trigger lazy creation.
		/// </summary>
		private K2Field _designTimeSiteURL;
		private K2Field _destDesignTimeSiteURL;
		private K2Field _designTimeListName;
		private K2Field _destDesignTimeListName;
		private K2Field _designTimeListFolder;
		private K2Field _designTimeContentType;
		private IWizardHostService _wizHostServ;
		private System.Net.CredentialCache _credCache;
		private K2Field _eventName;
		private ListItemsInitilzationArgs _initArgs;
		#endregion

		#region "Public Properties"

		/// <summary>
		/// Setters that call OnNotifyPropertyChanged rely on it to store the value through the ref
		/// field, because the getters return that field afterwards.
		/// </summary>
		public bool RunAdvancedMode
		{
			get { return _runAdvancedMode; }
			set { OnNotifyPropertyChanged("RunAdvancedMode", ref _runAdvancedMode, value); }
		}
		public ActionTypes SelectedAction
		{
			get { return _selectedAction; }
			set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
		}
		public SubActionTypes SubActionType
		{
			get { return _subActionTypes; }
			set { OnNotifyPropertyChanged("SubActionType", ref _subActionTypes, value); }
		}
		public int SelectedItemID
		{
			get { return _selectedItemID; }
			set { OnNotifyPropertyChanged("SelectedItemID", ref _selectedItemID, value); }
		}
		public int SelectedMetaDataItem
		{
			get { return _selectedMetaDataItem; }
			set { OnNotifyPropertyChanged("SelectedMetaDataItem", ref _selectedMetaDataItem, value); }
		}
		/// <summary>
		/// CurrentItem, WizHostServ, CredCache and InitArgs assign their fields directly, without
		/// going through OnNotifyPropertyChanged.
		/// </summary>
		public object CurrentItem
		{
			get { return _currentItem; }
			set { _currentItem = value; }
		}

		public K2Field DesignTimeSiteURL
		{
			get
			{
				// Creating the field through the property setter stores it and sends it through
				// OnNotifyPropertyChanged, so even a first read goes through that call.
				if (_designTimeSiteURL == null)
					DesignTimeSiteURL = new K2Field(this);

				return _designTimeSiteURL;
			}
			set { OnNotifyPropertyChanged("DesignTimeSiteURL", ref _designTimeSiteURL, value); }
		}
		public K2Field DestDesignTimeSiteURL
		{
			get
			{
				if (_destDesignTimeSiteURL == null)
					DestDesignTimeSiteURL = new K2Field(this);

				return _destDesignTimeSiteURL;
			}
			set { OnNotifyPropertyChanged("DestDesignTimeSiteURL", ref _destDesignTimeSiteURL, value); }
		}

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
		public K2Field DestDesignTimeListName
		{
			get
			{
				if (_destDesignTimeListName == null)
					DestDesignTimeListName = new K2Field(this);

				return _destDesignTimeListName;
			}
			set { OnNotifyPropertyChanged("DestDesignTimeListName", ref _destDesignTimeListName, value); }
		}

		public K2Field DesignTimeListFolder
		{
			get
			{
				if (_designTimeListFolder == null)
					DesignTimeListFolder = new K2Field(this);

				return _designTimeListFolder;
			}
			set { OnNotifyPropertyChanged("DesignTimeListFolder", ref _designTimeListFolder, value); }
		}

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

		public IWizardHostService WizHostServ
		{
			get { return _wizHostServ; }
			set { _wizHostServ = value; }
		}
		public System.Net.CredentialCache CredCache
		{
			get
			{
				// Created on first read but stored straight into the field, so this lazy path
				// bypasses OnNotifyPropertyChanged.
				if (_credCache == null)
					_credCache = new System.Net.CredentialCache();
				return _credCache;
			}
			set { _credCache = value; }
		}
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

		#endregion

		#region "Constructors"

		public ListItemWizardDefinition() { }

		public ListItemWizardDefinition(SourceCode.Configuration.WizardElement registeredWizard)
			: base(registeredWizard)
		{
		}

		#endregion

		#region "Serialization"

		/// <summary>
		/// Writes every property that OnLoad reads, but writes some of them only conditionally, so
		/// a round trip can leave keys absent.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Save any items that need to be saved here.
			if (_runAdvancedMode)
				content.SetProperty("RunAdvancedMode", _runAdvancedMode);

			// These four values are written unconditionally. RunAdvancedMode above is written only
			// when true, so false leaves no key, and a later load keeps the object's default
			// false.
			content.SetProperty("SelectedAction", _selectedAction);
			content.SetProperty("SubActionType", _subActionTypes);
			content.SetProperty("SelectedItemID", _selectedItemID);
			content.SetProperty("SelectedMetaDataItem", _selectedMetaDataItem);

			// A null or empty field writes no key, so after loading it comes back as a fresh empty
			// field on its first read.
			if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
				content.SetProperty("DesignTimeSiteURL", _designTimeSiteURL);
			if (!K2Field.IsNullOrEmpty(_destDesignTimeSiteURL))
				content.SetProperty("DestDesignTimeSiteURL", _destDesignTimeSiteURL);

			if (!K2Field.IsNullOrEmpty(_designTimeListName))
				content.SetProperty("DesignTimeListName", _designTimeListName);
			if (!K2Field.IsNullOrEmpty(_destDesignTimeListName))
				content.SetProperty("DestDesignTimeListName", _destDesignTimeListName);

			if (!K2Field.IsNullOrEmpty(_designTimeListFolder))
				content.SetProperty("DesignTimeListFolder", _designTimeListFolder);

			if (!K2Field.IsNullOrEmpty(_designTimeContentType))
				content.SetProperty("DesignTimeContentType", _designTimeContentType);

			if(!K2Field.IsNullOrEmpty(_eventName))
				content.SetProperty("EventName", _eventName);
		}

		/// <summary>
		/// Every key is guarded by HasProperty, so missing keys leave the current value in place.
		/// The exception is SelectedMetaDataItem, which falls back to -1.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Load any saved items here. Note that items might not be there because of changes to the save/load code in earlier releases, thus defaults should be specified for each supported property.
			if (content.HasProperty("RunAdvancedMode"))
				RunAdvancedMode = content.GetPropertyAsBoolean("RunAdvancedMode");
			if (content.HasProperty("SelectedAction"))
				SelectedAction = (ActionTypes)content.GetPropertyAsEnum("SelectedAction", typeof(ActionTypes));
			// FileType is checked before SubActionType, so if both keys exist the FileType value
			// is the one used.
			if (content.HasProperty("FileType"))
				SubActionType = (SubActionTypes)content.GetPropertyAsEnum("FileType", typeof(SubActionTypes));
			else if (content.HasProperty("SubActionType"))
				SubActionType = (SubActionTypes)content.GetPropertyAsEnum("SubActionType", typeof(SubActionTypes));
			if (content.HasProperty("SelectedItemID"))
				SelectedItemID = content.GetPropertyAsInteger("SelectedItemID");
			if (content.HasProperty("SelectedMetaDataItem"))
				SelectedMetaDataItem = content.GetPropertyAsInteger("SelectedMetaDataItem");
			else
				SelectedMetaDataItem = -1;

			// DesgnTimeSiteURL is preferred over DesignTimeSiteURL, and DesgnTimeContentType over
			// DesignTimeContentType below. OnSave only ever writes the DesignTime spelling.
			if (content.HasProperty("DesgnTimeSiteURL"))
				DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesgnTimeSiteURL");
			else if (content.HasProperty("DesignTimeSiteURL"))
				DesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeSiteURL");
			if (content.HasProperty("DestDesignTimeSiteURL"))
				DestDesignTimeSiteURL = (K2Field)content.GetPropertyAsPersistableObject("DestDesignTimeSiteURL");

			if ((content.HasProperty("DesignTimeListName")))
				DesignTimeListName = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeListName");
			if ((content.HasProperty("DestDesignTimeListName")))
				DestDesignTimeListName = (K2Field)content.GetPropertyAsPersistableObject("DestDesignTimeListName");

			if (content.HasProperty("DesignTimeListFolder"))
				DesignTimeListFolder = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeListFolder");

			if (content.HasProperty("DesgnTimeContentType"))
				DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesgnTimeContentType");
			else if (content.HasProperty("DesignTimeContentType"))
				DesignTimeContentType = (K2Field)content.GetPropertyAsPersistableObject("DesignTimeContentType");

			if (content.HasProperty("EventName"))
				EventName = (K2Field)content.GetPropertyAsPersistableObject("EventName");

		}

		#endregion

		public ListItemsInitilzationArgs InitArgs
		{
			get { return _initArgs; }
			set { _initArgs = value; }
		}

		#region "Housekeeping"

		/// <summary>
		/// Disposes only the K2Field instances, and only when disposing is true. The references are
		/// cleared on both paths before the base class runs its own disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_designTimeSiteURL != null)
					_designTimeSiteURL.Dispose();
				if (_destDesignTimeSiteURL != null)
					_destDesignTimeSiteURL.Dispose();

				if (_designTimeListName != null)
					_designTimeListName.Dispose();
				if (_destDesignTimeListName != null)
					_destDesignTimeListName.Dispose();

				if (_designTimeListFolder != null)
					_designTimeListFolder.Dispose();
				if (_designTimeContentType != null)
					_designTimeContentType.Dispose();
				if (_eventName != null)
					_eventName.Dispose();
			}
			// Clearing the fields means any later read of a K2Field property creates a new empty
			// field rather than returning a disposed one.
			_credCache = null;
			_currentItem = null;
			_designTimeSiteURL = null;
			_destDesignTimeSiteURL = null;
			_designTimeListName = null;
			_destDesignTimeListName = null;
			_designTimeListFolder = null;
			_designTimeContentType = null;
			_eventName = null;
			_initArgs = null;
			_wizHostServ = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Copies state onto a definition produced by the base Clone. CurrentItem, CredCache,
		/// WizHostServ and InitArgs are not assigned in this override.
		/// </summary>
		public override T Clone<T>()
		{
			var definition = base.Clone<ListItemWizardDefinition>();

			// Clone any items here, (Do not dispose the input parameter object)
			if (_runAdvancedMode)
				definition.RunAdvancedMode = _runAdvancedMode;

			// These go through the clone's setters, so the copied values pass through
			// OnNotifyPropertyChanged on the new object.
			definition.SelectedAction = _selectedAction;
			definition.SubActionType = _subActionTypes;
			definition.SelectedItemID = _selectedItemID;
			definition.SelectedMetaDataItem = _selectedMetaDataItem;

			// Each non-empty field is copied with Clone<K2Field>, so the two definitions do not
			// share field instances. Empty ones are skipped, and the clone creates its own field
			// on first read.
			if (!K2Field.IsNullOrEmpty(_designTimeSiteURL))
				definition.DesignTimeSiteURL = _designTimeSiteURL.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_destDesignTimeSiteURL))
				definition.DestDesignTimeSiteURL = _destDesignTimeSiteURL.Clone<K2Field>();


			if (!K2Field.IsNullOrEmpty(_designTimeListName))
				definition.DesignTimeListName = _designTimeListName.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_destDesignTimeListName))
				definition.DestDesignTimeListName = _destDesignTimeListName.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_designTimeListFolder))
				definition.DesignTimeListFolder = _designTimeListFolder.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_designTimeContentType))
				definition.DesignTimeContentType = _designTimeContentType.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_eventName))
				definition.EventName = _eventName.Clone<K2Field>();

			// The as cast yields null when T is neither ListItemWizardDefinition nor one of its
			// base types.
			return definition as T;
		}

		#endregion
	}
}
