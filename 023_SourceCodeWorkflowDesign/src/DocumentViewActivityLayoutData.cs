using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents the Activity layout for the <see cref="DocumentView">document view</see>.
	/// </summary>
	public class DocumentViewActivityLayoutData : PersistableContainerObject, IEnumerable
	{
		#region Members

		/// <summary>
		/// Layout entries for this activity's events, one per event name, created on demand by
		/// EventLayoutData.
		/// </summary>
		private DocumentViewEventLayoutDataCollection _eventsLayoutData;
		/// <summary>
		/// Maps each Event object to the name it was filed under in _eventsLayoutData.
		/// </summary>
		private Dictionary<Event, string> _events = new Dictionary<Event, string>();
		private string _eventsAreaHeading;
		private string _eventsAreaDescription;
		private string _inheritanceAreaHeading;
		private string _inheritanceAreaDescription;
		private string _wizardAreaHeading;
		private string _wizardAreaDescription;
		private string _dataFieldsAreaHeading;
		private string _dataFieldsAreaDescription;
		private string _xmlFieldsAreaHeading;
		private string _xmlFieldsAreaDescription;
		private string _startLinesAreaHeading;
		private string _startLinesAreaDescription;
		private string _finishLinesAreaHeading;
		private string _finishLinesAreaDescription;
		private string _name;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentViewActivityLayoutData"/> class.
		/// </summary>
		public DocumentViewActivityLayoutData()
			: base()
		{
			// The collection gets this instance as its parent, so each event entry can reach the
			// activity layout that holds it.
			_eventsLayoutData = new DocumentViewEventLayoutDataCollection(this);
			// Starts empty rather than null; OnSave writes no Name while it stays empty.
			_name = "";

			// Every heading and description starts from its resource text. OnLoad falls back to
			// the same text when a property is absent, so a fresh layout and a loaded one that
			// lacks a value look the same.
			_eventsAreaHeading = Resources.DocumentView_EventsAreaHeading;
			_eventsAreaDescription = Resources.DocumentView_EventsAreaDescription;

			_wizardAreaHeading = Resources.DocumentView_WizardAreaHeading;
			_wizardAreaDescription = Resources.DocumentView_WizardAreaDescription;

			_dataFieldsAreaHeading = Resources.DocumentView_DataFieldsAreaHeading;
			_dataFieldsAreaDescription = Resources.DocumentView_DataFieldsAreaDescription;

			_xmlFieldsAreaHeading = Resources.DocumentView_XMLFieldsAreaHeading;
			_xmlFieldsAreaDescription = Resources.DocumentView_XMLFieldsAreaDescription;

			_startLinesAreaHeading = Resources.DocumentView_StartLinesAreaHeading;
			_startLinesAreaDescription = Resources.DocumentView_StartLinesAreaDescription;

			_finishLinesAreaHeading = Resources.DocumentView_FinishLinesAreaHeading;
			_finishLinesAreaDescription = Resources.DocumentView_FinishLinesAreaDescription;

			_inheritanceAreaHeading = Resources.DocumentView_InheritanceAreaHeading;
			_inheritanceAreaDescription = Resources.DocumentView_InheritanceAreaDescription;
		}

		/// <summary>
		/// Gets the event layout data, creating it when it does not exist yet.
		/// </summary>
		/// <param name="event">The event.</param>
		/// <returns></returns>
		public DocumentViewEventLayoutData EventLayoutData(Event @event)
		{
			// Returns the entry for the event, creating and registering it on first use. Repeated
			// calls for the same event name return the same instance.
			DocumentViewEventLayoutData d = null;
			// Entries are keyed by the event's name, not by the Event object. Two Event objects
			// with the same name share one entry.
			string key = @event.Name;
			if (!EventsLayoutData.Contains(key))
			{
				d = new DocumentViewEventLayoutData(@event);

				// The new entry must be added before it is returned. Otherwise the next call would
				// build a second entry for the same name.
				EventsLayoutData.Add(key, d);

				// An Event already in the map is re-pointed to its key instead of added.
				// Dictionary.Add would throw on the duplicate.
				if (_events.ContainsKey(@event))
					_events[@event] = key;
				else
					_events.Add(@event, key);
			}
			else
				d = EventsLayoutData[key];

			return d;
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Gets the events layout data.
		/// </summary>
		/// <value>The events layout data.</value>
		internal DocumentViewEventLayoutDataCollection EventsLayoutData
		{
			get { return _eventsLayoutData; }
		}

		/// <summary>
		/// Chains to the parameterless constructor so the resource defaults are set first, then
		/// takes the activity's name.
		/// </summary>
		internal DocumentViewActivityLayoutData(Activity activity)
			: this()
		{
			_name = activity.Name;
		}

		#endregion
		#region Overridden Methods

		/// <summary>
		/// Called when loading an activity layout data instance.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
		{
			// Base state is loaded before this object's own properties are applied.
			base.OnLoad(content);

			// Loading replaces the event entries rather than merging them. The Event map is also
			// reset, so no Event still points at an entry from the previous state.
			_eventsLayoutData.Clear();
			_events = new Dictionary<Event, string>();
			if (content.HasProperty("EventsLayoutData"))
				content.GetListProperty("EventsLayoutData", EventsLayoutData);

			if (content.HasProperty("Name"))
				Name = content.GetPropertyAsString("Name");

			#region EventsAreaHeading

			// OnSave omits empty or null strings, so an absent property means empty or default.
			// Example: a heading saved as "" is not written and reads back as the resource text,
			// not as "". Every block below follows the same rule.
			if (content.HasProperty("EventsAreaHeading"))
				EventsAreaHeading = content.GetPropertyAsString("EventsAreaHeading");
			else
				EventsAreaHeading = Resources.DocumentView_EventsAreaHeading;

			#endregion
			
			#region EventsAreaDescription

			if (content.HasProperty("EventsAreaDescription"))
				EventsAreaDescription = content.GetPropertyAsString("EventsAreaDescription");
			else
				EventsAreaDescription = Resources.DocumentView_EventsAreaDescription;

			#endregion
			
			#region WizardAreaHeading

			if (content.HasProperty("WizardAreaHeading"))
				WizardAreaHeading = content.GetPropertyAsString("WizardAreaHeading");
			else
				WizardAreaHeading = Resources.DocumentView_WizardAreaHeading;
			#endregion

			#region WizardAreaDescription

			if (content.HasProperty("WizardAreaDescription"))
				WizardAreaDescription = content.GetPropertyAsString("WizardAreaDescription");
			else
				WizardAreaDescription = Resources.DocumentView_WizardAreaDescription;

			#endregion

			#region DataFieldsAreaHeading

			if (content.HasProperty("DataFieldsAreaHeading"))
				DataFieldsAreaHeading = content.GetPropertyAsString("DataFieldsAreaHeading");
			else
				DataFieldsAreaHeading = Resources.DocumentView_DataFieldsAreaHeading;

			#endregion

			#region DataFieldsAreaDescription

			if (content.HasProperty("DataFieldsAreaDescription"))
				DataFieldsAreaDescription = content.GetPropertyAsString("DataFieldsAreaDescription");
			else
				DataFieldsAreaDescription = Resources.DocumentView_DataFieldsAreaDescription;

			#endregion

			#region XMLFieldsAreaHeading

			if (content.HasProperty("XMLFieldsAreaHeading"))
				XMLFieldsAreaHeading = content.GetPropertyAsString("XMLFieldsAreaHeading");
			else
				XMLFieldsAreaHeading = Resources.DocumentView_XMLFieldsAreaHeading;

			#endregion

			#region XMLFieldsAreaDescription

			if (content.HasProperty("XMLFieldsAreaDescription"))
				XMLFieldsAreaDescription = content.GetPropertyAsString("XMLFieldsAreaDescription");
			else
				XMLFieldsAreaDescription = Resources.DocumentView_XMLFieldsAreaDescription;

			#endregion

			#region StartLinesAreaHeading

			if (content.HasProperty("StartLinesAreaHeading"))
				StartLinesAreaHeading = content.GetPropertyAsString("StartLinesAreaHeading");
			else
				StartLinesAreaHeading = Resources.DocumentView_StartLinesAreaHeading;

			#endregion

			#region StartLinesAreaDescription

			if (content.HasProperty("StartLinesAreaDescription"))
				StartLinesAreaDescription = content.GetPropertyAsString("StartLinesAreaDescription");
			else
				StartLinesAreaDescription = Resources.DocumentView_StartLinesAreaDescription;

			#endregion

			#region FinishLinesAreaHeading

			if (content.HasProperty("FinishLinesAreaHeading"))
				FinishLinesAreaHeading = content.GetPropertyAsString("FinishLinesAreaHeading");
			else
				FinishLinesAreaHeading = Resources.DocumentView_FinishLinesAreaHeading;

			#endregion

			#region FinishLinesAreaDescription

			if (content.HasProperty("FinishLinesAreaDescription"))
				FinishLinesAreaDescription = content.GetPropertyAsString("FinishLinesAreaDescription");
			else
				FinishLinesAreaDescription = Resources.DocumentView_FinishLinesAreaDescription;

			#endregion

			#region InheritanceAreaHeading

			if (content.HasProperty("InheritanceAreaHeading"))
				InheritanceAreaHeading = content.GetPropertyAsString("InheritanceAreaHeading");
			else
				InheritanceAreaHeading = Resources.DocumentView_InheritanceAreaHeading;

			#endregion

			#region InheritanceAreaDescription

			if (content.HasProperty("InheritanceAreaDescription"))
				InheritanceAreaDescription = content.GetPropertyAsString("InheritanceAreaDescription");
			else
				InheritanceAreaDescription = Resources.DocumentView_InheritanceAreaDescription;

			#endregion
		}

		/// <summary>
		/// Called when saving an activity layout data instance.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
		{
			// Base state is written before this object's own properties.
			base.OnSave(content);

			// The event list is written only when it has entries. OnLoad checks HasProperty before
			// reading it.
			if (_eventsLayoutData != null && _eventsLayoutData.Count > 0)
				content.SetListProperty("EventsLayoutData", _eventsLayoutData);

			// Null or empty values are skipped. On reload they come back as the resource default.
			if (!String.IsNullOrEmpty(_eventsAreaHeading))
				content.SetProperty("EventsAreaHeading", _eventsAreaHeading);
			
			if (!String.IsNullOrEmpty(_eventsAreaDescription))
				content.SetProperty("EventsAreaDescription", _eventsAreaDescription);
			
			if (!String.IsNullOrEmpty(_wizardAreaHeading))
				content.SetProperty("WizardAreaHeading", _wizardAreaHeading);
			
			if (!String.IsNullOrEmpty(_wizardAreaDescription))
				content.SetProperty("WizardAreaDescription", _wizardAreaDescription);

			if (!String.IsNullOrEmpty(_dataFieldsAreaHeading))
				content.SetProperty("DataFieldsAreaHeading", _dataFieldsAreaHeading);
			
			if (!String.IsNullOrEmpty(_dataFieldsAreaDescription))
				content.SetProperty("DataFieldsAreaDescription", _dataFieldsAreaDescription);
			
			if (!String.IsNullOrEmpty(_xmlFieldsAreaHeading))
				content.SetProperty("XMLFieldsAreaHeading", _xmlFieldsAreaHeading);
			
			if (!String.IsNullOrEmpty(_xmlFieldsAreaDescription))
				content.SetProperty("XMLFieldsAreaDescription", _xmlFieldsAreaDescription);
			
			if (!String.IsNullOrEmpty(_startLinesAreaHeading))
				content.SetProperty("StartLinesAreaHeading", _startLinesAreaHeading);
			
			if (!String.IsNullOrEmpty(_startLinesAreaDescription))
				content.SetProperty("StartLinesAreaDescription", _startLinesAreaDescription);
			
			if (!String.IsNullOrEmpty(_finishLinesAreaHeading))
				content.SetProperty("FinishLinesAreaHeading", _finishLinesAreaHeading);
			
			if (!String.IsNullOrEmpty(_finishLinesAreaDescription))
				content.SetProperty("FinishLinesAreaDescription", _finishLinesAreaDescription);

			if (!String.IsNullOrEmpty(_inheritanceAreaHeading))
				content.SetProperty("InheritanceAreaHeading", _inheritanceAreaHeading);
			
			if (!String.IsNullOrEmpty(_inheritanceAreaDescription))
				content.SetProperty("InheritanceAreaDescription", _inheritanceAreaDescription);

			if (!String.IsNullOrEmpty(_name))
				content.SetProperty("Name", _name);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the heading of the events area.
		/// </summary>
		/// <value>The heading of the events.</value>
		public string EventsAreaHeading
		{
			get { return _eventsAreaHeading; }
			// Every setter goes through the base notifier with the backing field by ref. Keep each
			// string argument equal to its property's name.
			set { base.OnNotifyPropertyChanged<string>("EventsAreaHeading", ref _eventsAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the events area.
		/// </summary>
		/// <value>The description of the events.</value>
		public string EventsAreaDescription
		{
			get { return _eventsAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("EventsAreaDescription", ref _eventsAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the inheritance area.
		/// </summary>
		/// <value>The inheritance area heading.</value>
		public string InheritanceAreaHeading
		{
			get { return _inheritanceAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("InheritanceAreaHeading", ref _inheritanceAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the inheritance area.
		/// </summary>
		/// <value>The description of the inheritance.</value>
		public string InheritanceAreaDescription
		{
			get { return _inheritanceAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("InheritanceAreaDescription", ref _inheritanceAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the wizards area.
		/// </summary>
		/// <value>The heading of the wizard.</value>
		public string WizardAreaHeading
		{
			get { return _wizardAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("WizardAreaHeading", ref _wizardAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the wizards area.
		/// </summary>
		/// <value>The description of the wizard.</value>
		public string WizardAreaDescription
		{
			get { return _wizardAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("WizardAreaDescription", ref _wizardAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the data fields area.
		/// </summary>
		/// <value>The heading of the data fields.</value>
		public string DataFieldsAreaHeading
		{
			get { return _dataFieldsAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("DataFieldsAreaHeading", ref _dataFieldsAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the data fields area.
		/// </summary>
		/// <value>The description of the data fields.</value>
		public string DataFieldsAreaDescription
		{
			get { return _dataFieldsAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("DataFieldsAreaDescription", ref _dataFieldsAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the XML fields area.
		/// </summary>
		/// <value>The heading of the XML fields.</value>
		public string XMLFieldsAreaHeading
		{
			get { return _xmlFieldsAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("XMLFieldsAreaHeading", ref _xmlFieldsAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the XML fields area.
		/// </summary>
		/// <value>The description of the XML fields.</value>
		public string XMLFieldsAreaDescription
		{
			get { return _xmlFieldsAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("XMLFieldsAreaDescription", ref _xmlFieldsAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the start lines area.
		/// </summary>
		/// <value>The heading of the start lines.</value>
		public string StartLinesAreaHeading
		{
			get { return _startLinesAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("StartLinesAreaHeading", ref _startLinesAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the start lines area.
		/// </summary>
		/// <value>The description of the start lines.</value>
		public string StartLinesAreaDescription
		{
			get { return _startLinesAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("StartLinesAreaDescription", ref _startLinesAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the heading of the finish lines area.
		/// </summary>
		/// <value>The heading of the finish lines.</value>
		public string FinishLinesAreaHeading
		{
			get { return _finishLinesAreaHeading; }
			set { base.OnNotifyPropertyChanged<string>("FinishLinesAreaHeading", ref _finishLinesAreaHeading, value); }
		}

		/// <summary>
		/// Gets or sets the description of the finish lines area.
		/// </summary>
		/// <value>The description of the finish lines.</value>
		public string FinishLinesAreaDescription
		{
			get { return _finishLinesAreaDescription; }
			set { base.OnNotifyPropertyChanged<string>("FinishLinesAreaDescription", ref _finishLinesAreaDescription, value); }
		}

		/// <summary>
		/// Gets or sets the parent view.
		/// </summary>
		/// <value>The parent view.</value>
		internal DocumentView ParentView
		{
			// Container is cast directly, so this throws InvalidCastException if the container is
			// not a DocumentView.
			get { return (DocumentView)Container; }
			set { Container = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="Activity"/> name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return _name; }
			set { base.OnNotifyPropertyChanged<string>("Name", ref _name, value); }
		}

		#endregion

		#region Protected Properties

		/// <summary>
		/// Gets the <see cref="SourceCode.Framework.PersistableObject"/> instances list.
		/// </summary>
		/// <value>The contained list.</value>
		protected override IEnumerable ContainedList
		{
			get
			{
				// Siblings are the parent view's activity layouts. Returns null while this layout
				// is not attached to a view.
				if (ParentView != null)
					return ParentView.ActivitiesLayoutData;
				else
					return null;
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that can iterate through the collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"></see> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerating an activity layout yields its event layout entries.
			return EventsLayoutData.GetEnumerator();
		}

		#endregion
	}
}
