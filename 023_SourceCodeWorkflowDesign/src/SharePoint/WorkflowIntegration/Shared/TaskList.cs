/*
 * Holds the title, ID, description and create-new flag of a task list and moves them between the
 * persistence store (OnLoad and OnSave), a copy (Clone) and a TaskList XML fragment (GetXML). The
 * keys passed to OnNotifyPropertyChanged are the same ones OnLoad and OnSave read and write, all
 * prefixed "TaskList".
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{

	public class TaskList : PersistableContainerObject
	{
		#region Declarations

		private K2Field _title;
		private Guid _id;
		private string _description;
		private bool _createNew;

		#endregion

		#region Properties

		public K2Field Title
		{
			get
			{
				// The getter creates an empty field through the setter, so Title never returns
				// null, even after Dispose.
				if (_title == null) Title = new K2Field();
				return _title;
			}
			set { OnNotifyPropertyChanged("TaskListTitle", ref _title, value); }
		}

		public Guid ID
		{
			get
			{
				return _id;
			}
			set { OnNotifyPropertyChanged("TaskListID", ref _id, value); }
		}


		public string Description
		{
			get
			{
				if (_description == null) Description = String.Empty;
				return _description;
			}
			set { OnNotifyPropertyChanged("TaskListDescription", ref _description, value); }
		}

		public bool CreateNew
		{
			get
			{
				return _createNew;
			}
			set { OnNotifyPropertyChanged("TaskListCreateNew", ref _createNew, value); }
		}

		#endregion
		#region Constructors

		public TaskList() : base()
		{
			this.Title = new K2Field();
			this.ID = Guid.Empty;
			this.Description = String.Empty;
			this.CreateNew = false;
		}

		public TaskList(PersistableContainerObject Parent)
			: this()
		{
			this.Container = Parent;
		}

		#endregion

		#region Methods

		#region PersistableContainerObject

		/// <summary>
		/// Keys are optional, and an absent one leaves the constructor default. A malformed ID
		/// string makes the Guid constructor throw FormatException.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("TaskListTitle")) Title = (K2Field)content.GetPropertyAsPersistableObject("TaskListTitle");
			if (content.HasProperty("TaskListID")) ID = new Guid(content.GetPropertyAsString("TaskListID"));
			if (content.HasProperty("TaskListDescription")) Description = content.GetPropertyAsString("TaskListDescription");
			if (content.HasProperty("TaskListCreateNew")) CreateNew = content.GetPropertyAsBoolean("TaskListCreateNew");
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// Title and description are skipped when empty and CreateNew when false, which matches
			// the defaults OnLoad falls back to.
			if (!K2Field.IsNullOrEmpty(_title)) content.SetProperty("TaskListTitle", _title);
			// The ID is always written, because a Guid's string form is never empty. Guid.Empty is
			// stored as all zeros and reads back as Guid.Empty.
			if (!string.IsNullOrEmpty(_id.ToString())) content.SetProperty("TaskListID", _id.ToString());
			if (!string.IsNullOrEmpty(_description)) content.SetProperty("TaskListDescription", _description);
			if (_createNew) content.SetProperty("TaskListCreateNew", _createNew);
		}

		public override T Clone<T>()
		{
			TaskList o = base.Clone<TaskList>();
			if (!K2Field.IsNullOrEmpty(_title))
				o.Title = _title.Clone<K2Field>();
			// This is the same always-true test as in OnSave, so the ID is copied in every case.
			// Only the title is cloned into a new object.
			if (!string.IsNullOrEmpty(_id.ToString()))
				o.ID = _id;
			if (!string.IsNullOrEmpty(_description))
				o.Description = _description;
			if (_createNew)
				o.CreateNew = _createNew;
			return o as T;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._title != null)
				{
					this._title.Dispose();
				}
			}
            
			// Only the title reference is cleared, and the Title getter rebuilds an empty field if
			// it is read afterwards.
			this._title = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the Xml for this task list
		/// </summary>
		public string GetXML()
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			// Produces a TaskList element with Title, ID, Description and CreateNew children and
			// no XML declaration. CreateNew becomes "True" or "False", and a default ID becomes
			// "00000000-0000-0000-0000-000000000000".
			xmlTextWriter.WriteStartElement("TaskList");

			xmlTextWriter.WriteStartElement("Title");
			xmlTextWriter.WriteValue(this.Title.DesignTimeValue);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("ID");
			xmlTextWriter.WriteValue(this.ID.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("Description");
			xmlTextWriter.WriteValue(this.Description);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("CreateNew");
			xmlTextWriter.WriteValue(this.CreateNew.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
			return stringWriter.ToString();
		}

		protected override IEnumerable ContainedList
		{
			// Returns null, so the container sees no child collection.
			get { return null; }
		} 
		#endregion

		#endregion

	}
}
