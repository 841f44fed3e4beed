/*
 * Holds the title, ID, description and create-new flag of an associated list, and moves them to
 * and from three places. OnLoad and OnSave exchange them with the persistence store, Clone makes a
 * copy, and GetXML writes them out as an XML fragment. The keys passed to OnNotifyPropertyChanged
 * are the same ones OnLoad and OnSave use. Type is the exception: it bypasses notification and
 * persistence and is carried only by Clone.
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

	public class AssociatedList : PersistableContainerObject
	{
		#region Declarations

		private K2Field _title;
		private Guid _id;
		private string _description;
		private bool _createNew;
		private K2SPBaseType _type;

		#endregion

		#region Properties

		public K2Field Title
		{
			get
			{
				// The getter creates an empty field through the setter, so callers never get null,
				// even after Dispose has cleared the field.
				if (_title == null) Title = new K2Field();
				return _title;
			}
			set { OnNotifyPropertyChanged("AssociatedListTitle", ref _title, value); }
		}

		public Guid ID
		{
			get
            {
				return _id;
			}
			set { OnNotifyPropertyChanged("AssociatedListID", ref _id, value); }
		}


		public string Description
		{
			get
			{
				if (_description == null) Description = String.Empty;
				return _description;
			}
			set { OnNotifyPropertyChanged("AssociatedListDescription", ref _description, value); }
		}

        public bool CreateNew
        {
			get
			{
				return _createNew;
			}
			set { OnNotifyPropertyChanged("AssociatedListCreateNew", ref _createNew, value); }
        }

        /// <summary>
        /// Set directly with no change notification, and neither OnSave nor OnLoad touches it, so
        /// its value carries over only through Clone.
        /// </summary>
        public K2SPBaseType Type
        {
            get { return _type; }
            set { _type = value; }
        }

		#endregion
		#region Constructors

		public AssociatedList() : base()
		{
			// The title field is built with this instance passed in, unlike the empty field the
			// Title getter creates when the field is null.
			this.Title = new K2Field(this);
			this.ID = Guid.Empty;
			this.Description = String.Empty;
			this.CreateNew = false;
		}

		public AssociatedList(PersistableContainerObject Parent)
			: this()
		{
			this.Container = Parent;
		}

		#endregion

		#region Methods

		#region PersistableContainerObject

		/// <summary>
		/// Each key is optional, and a missing one leaves the constructor default in place. The ID
		/// string goes through the Guid constructor, which throws FormatException on a malformed
		/// value.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("AssociatedListTitle")) Title = (K2Field)content.GetPropertyAsPersistableObject("AssociatedListTitle");
			if (content.HasProperty("AssociatedListID")) ID = new Guid(content.GetPropertyAsString("AssociatedListID"));
			if (content.HasProperty("AssociatedListDescription")) Description = content.GetPropertyAsString("AssociatedListDescription");
			if (content.HasProperty("AssociatedListCreateNew")) CreateNew = content.GetPropertyAsBoolean("AssociatedListCreateNew");
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (!K2Field.IsNullOrEmpty(_title)) content.SetProperty("AssociatedListTitle", _title);
			// A Guid's string form is never empty, so the ID is always written. Guid.Empty saves
			// as "00000000-0000-0000-0000-000000000000" and loads back as Guid.Empty.
			if (!string.IsNullOrEmpty(_id.ToString())) content.SetProperty("AssociatedListID", _id.ToString());
			if (!string.IsNullOrEmpty(_description)) content.SetProperty("AssociatedListDescription", _description);
			// Only true is written. A false flag is omitted, and loading then keeps the
			// constructor's false.
			if (_createNew) content.SetProperty("AssociatedListCreateNew", _createNew);
		}

		public override T Clone<T>()
		{
			// Title gets its own cloned field, while ID and Type are copied as values. Description
			// is copied only when non-empty, and the flag only when true.
			AssociatedList o = base.Clone<AssociatedList>();
			if (!K2Field.IsNullOrEmpty(_title))
				o.Title = _title.Clone<K2Field>();
			o.ID = _id;
			if (!string.IsNullOrEmpty(_description))
				o.Description = _description;
			if (_createNew)
				o.CreateNew = _createNew;
            o.Type = _type;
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

			// References are cleared even when disposing is false, so a later Title read builds a
			// fresh empty field.
			this._title = null;
			this._description = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the Xml for this associated list
		/// </summary>
		public string GetXML()
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			// WriteStartDocument is never called, so the result is a bare AssociatedSPList element
			// with no XML declaration. CreateNew is written as "True" or "False".
			xmlTextWriter.WriteStartElement("AssociatedSPList");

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
