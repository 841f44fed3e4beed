using System.Drawing.Design;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
 



namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
	/// <summary>
	/// This class contains the logic to represent an ASP.NET page.
	/// </summary>
	public class ASPNETSinglePageGenerationProperties : PersistableContainerObject
	{
		#region Private Members

		private K2Field _workflowName;
		private K2Field _webSitePath;
		private K2Field _server;
		private K2Field _service;
		private K2Field _pageName;
		private K2Field _pageTitle;
		private K2Field _layout;

		private ASPNETSmartObjectCollection _smartObjects = null;
		private ASPNETFieldCollection _dataFields = null;
		private ASPNETFieldCollection _xmlFields = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Initialize a new instance of the ASPNETSinglePageGenerationProperties class.
		/// </summary>
		public ASPNETSinglePageGenerationProperties()
		{
			// Every scalar field starts as an empty K2Field, so the getters never need to create
			// one on a new instance and OnSave skips them until they are given a value.
			this.WebSitePath = new K2Field();
			this.Layout = new K2Field();

			this.WebSitePath = new K2Field();
			this.WorkflowName = new K2Field();
			this.PageName = new K2Field();
			// The collections take this object as their parent, so items added to them belong to
			// this container.
			this.SmartObjects = new ASPNETSmartObjectCollection(this);
			this.DataFields = new ASPNETFieldCollection(this);
			this.XmlFields = new ASPNETFieldCollection(this);

			this.Server = new K2Field();
			this.Service = new K2Field();
			this.PageTitle = new K2Field();
		}

		/// <summary>
		/// Initialize a new instance of the ASPNETSinglePageGenerationProperties class.
		/// </summary>
		/// <param name="Parent">Containing/parent objects.</param>
		public ASPNETSinglePageGenerationProperties(PersistableContainerObject Parent)
			: this()
		{
			// Setting Container after this() links the object to its parent only once all its
			// fields exist.
			this.Container = Parent;
		}

		#endregion

		#region Base Class Methods

		/// <summary>
		/// Called by the base class to load the persistable properties.
		/// </summary>
		/// <param name="content">The information used to load the persistable properties.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			// The base class loads its own properties first, so these assignments run on top of
			// what it restored.
			base.OnLoad(content);

			// Each property is read only if it was saved. OnSave leaves out empty fields, so a
			// missing key keeps the empty default made by the constructor.
			if (content.HasProperty("WebSitePath"))
				this.WebSitePath = (K2Field)content.GetPropertyAsPersistableObject("WebSitePath");

			if (content.HasProperty("WorkflowName"))
				this.WorkflowName = (K2Field)content.GetPropertyAsPersistableObject("WorkflowName");

			if (content.HasProperty("PageName"))
				this.PageName = (K2Field)content.GetPropertyAsPersistableObject("PageName");


			if (content.HasProperty("WebSitePath"))
				this.WebSitePath = (K2Field)content.GetPropertyAsPersistableObject("WebSitePath");

			if (content.HasProperty("Server"))
				this.Server = (K2Field)content.GetPropertyAsPersistableObject("Server");

			if (content.HasProperty("Service"))
				this.Service = (K2Field)content.GetPropertyAsPersistableObject("Service");

			if (content.HasProperty("Layout"))
				this.Layout = (K2Field)content.GetPropertyAsPersistableObject("Layout");

			if (content.HasProperty("PageTitle"))
				this.PageTitle = (K2Field)content.GetPropertyAsPersistableObject("PageTitle");

			// The lists are filled in place on the existing collections, so they keep this object
			// as their parent.
			if (content.HasProperty("SmartObjects"))
			{
				content.GetListProperty("SmartObjects", this.SmartObjects);
			}

			if (content.HasProperty("DataFields"))
			{
				content.GetListProperty("DataFields", this.DataFields);
			}

			if (content.HasProperty("XmlFields"))
			{
				content.GetListProperty("XmlFields", this.XmlFields);
			}
		}

		/// <summary>
		/// Called by the base class to save the persistable properties.
		/// </summary>
		/// <param name="content">The information used to save the persistable properties.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			//Only save non-default values to reduce Project File size
			if (!K2Field.IsNullOrEmpty(_webSitePath))
			{
				content.SetProperty("WebSitePath", _webSitePath);
			}

			if (!K2Field.IsNullOrEmpty(_workflowName))
			{
				content.SetProperty("WorkflowName", _workflowName);
			}

			if (!K2Field.IsNullOrEmpty(_layout))
			{
				content.SetProperty("Layout", _layout);
			}

			if (!K2Field.IsNullOrEmpty(_pageName))
			{
				content.SetProperty("PageName", _pageName);
			}

			if (!K2Field.IsNullOrEmpty(_server))
			{
				content.SetProperty("Server", _server);
			}

			if (!K2Field.IsNullOrEmpty(_service))
			{
				content.SetProperty("Service", _service);
			}

			if (!K2Field.IsNullOrEmpty(_pageTitle))
			{
				content.SetProperty("PageTitle", _pageTitle);
			}

			// The collections are written even when they hold no items.
			if (_smartObjects != null)
			{
				content.SetListProperty("SmartObjects", _smartObjects);
			}

			if (_dataFields != null)
			{
				content.SetListProperty("DataFields", _dataFields);
			}

			if (_xmlFields != null)
			{
				content.SetListProperty("XmlFields", _xmlFields);
			}
		}

		/// <summary>
		/// Called by the base class to clone the current object.
		/// </summary>
		/// <typeparam name="T">The type of object to create.</typeparam>
		/// <returns>The clones object.</returns>
		public override T Clone<T>()
		{
			// The base clone is filled in below with fresh copies of each field and item, so the
			// clone does not share K2Field instances with this object.
			ASPNETSinglePageGenerationProperties clone = base.Clone<ASPNETSinglePageGenerationProperties>();

			// Empty fields are not copied. The clone keeps the empty K2Field made by its own
			// constructor.
			if (!K2Field.IsNullOrEmpty(_workflowName))
			{
				clone.WorkflowName = _workflowName.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_webSitePath))
			{
				clone.WebSitePath = _webSitePath.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_server))
			{
				clone.Server = _server.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_service))
			{
				clone.Service = _service.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_pageName))
			{
				clone.PageName = _pageName.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_layout))
			{
				clone.Layout = _layout.Clone<K2Field>();
			}

			if (!K2Field.IsNullOrEmpty(_pageTitle))
			{
				clone.PageTitle = _pageTitle.Clone<K2Field>();
			}

			if (_smartObjects != null)
			{
				// Items are added to the clone's own collections, which take the clone as their
				// parent.
				foreach (ASPNETSmartObjectSource s in _smartObjects)
				{
					clone.SmartObjects.Add(s.Clone<ASPNETSmartObjectSource>());
				}
			}

			if (_dataFields != null)
			{
				foreach (K2Field df in _dataFields)
				{
					clone.DataFields.Add(df.Clone<K2Field>());
				}
			}

			if (_xmlFields != null)
			{
				foreach (K2Field xf in _xmlFields)
				{
					clone.XmlFields.Add(xf.Clone<K2Field>());
				}
			}

			return clone as T;
		}

		/// <summary>
		/// Implements the base class' dispose design pattern.
		/// </summary>
		/// <param name="disposing">True if the object is being disposed.</param>
		protected override void Dispose(bool disposing)
		{
			// Owned fields and list items are disposed only on an explicit Dispose. The references
			// are cleared in both cases.
			if (disposing)
			{
				if (_workflowName != null)
					_workflowName.Dispose();

				if (_webSitePath != null)
					_webSitePath.Dispose();

				if (_server != null)
					_server.Dispose();

				if (_service != null)
					_service.Dispose();

				if (_pageName != null)
					_pageName.Dispose();

				if (_layout != null)
					_layout.Dispose();

				if (_pageTitle != null)
					_pageTitle.Dispose();


				if (_smartObjects != null)
				{
					foreach (ASPNETSmartObjectSource s in _smartObjects)
						s.Dispose();
					// The lists are cleared after their items are disposed, so they hold no
					// disposed items.
					_smartObjects.Clear();
				}

				if (_dataFields != null)
				{
					foreach (K2Field df in _dataFields)
						df.Dispose();
					_dataFields.Clear();
				}

				if (_xmlFields != null)
				{
					foreach (K2Field xf in _xmlFields)
						xf.Dispose();
					_xmlFields.Clear();
				}
			}

			// A getter called after this point creates a new empty field, and the setter raises a
			// change notification for it.
			_workflowName = null;
			_webSitePath = null;
			_server = null;
			_service = null;
			_pageName = null;
			_layout = null;
			_pageTitle = null;

			_smartObjects = null;
			_dataFields = null;
			_xmlFields = null;

			// The base Dispose runs last, after this class has released what it owns.
			base.Dispose(disposing);
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Specifies the name for the ASPNET code behind and control class.
		/// </summary>
		public K2Field WorkflowName
		{
			get
			{
				// The getter assigns through the property setter, so creating the default also
				// goes through the change notification.
				if (_workflowName == null)
					this.WorkflowName = new K2Field();
				return _workflowName;
			}
			set
			{
				// OnNotifyPropertyChanged stores the value in the referenced field and reports the
				// change under this property name.
				base.OnNotifyPropertyChanged<K2Field>("WorkflowName", ref _workflowName, value);
			}
		}

		/// <summary>
		/// Specifies the path to save the ASPNET files.
		/// </summary>
		public K2Field WebSitePath
		{
			get
			{
				if (_webSitePath == null)
					this.WebSitePath = new K2Field();
				return _webSitePath;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("WebSitePath", ref _webSitePath, value);
			}
		}


		public K2Field Server
		{
			get
			{
				if (_server == null)
					this.Server = new K2Field();
				return _server;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("Server", ref _server, value);
			}
		}

		public K2Field Service
		{
			get
			{
				if (_service == null)
					this.Service = new K2Field();
				return _service;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("Service", ref _service, value);
			}
		}

		/// <summary>
		/// Specifies the name of the ASPNET file.
		/// </summary>
		public K2Field PageName
		{
			get
			{
				if (_pageName == null)
					this.PageName = new K2Field();
				return _pageName;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("PageName", ref _pageName, value);
			}
		}

		/// <summary>
		/// Specifies the title of the ASPNET file.
		/// </summary>
		public K2Field PageTitle
		{
			get
			{
				if (_pageTitle == null)
					this.PageTitle = new K2Field();
				return _pageTitle;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("PageTitle", ref _pageTitle, value);
			}
		}


		/// <summary>
		/// Specifies the format of the page. This is an enumerated field type.
		/// </summary>
		public K2Field Layout
		{
			get
			{
				if (_layout == null)
					this.Layout = new K2Field();
				return _layout;
			}
			set
			{
				base.OnNotifyPropertyChanged<K2Field>("Layout", ref _layout, value);
			}
		}

		public ASPNETSmartObjectCollection SmartObjects
		{
			get
			{
				// The collection is created on first use with this object as its parent, so
				// callers always get a collection and never null.
				if (_smartObjects == null)
					this.SmartObjects = new ASPNETSmartObjectCollection(this);
				return _smartObjects;
			}
			set
			{
				base.OnNotifyPropertyChanged<ASPNETSmartObjectCollection>("SmartObjects", ref _smartObjects, value);
			}
		}

		public ASPNETFieldCollection DataFields
		{
			get
			{
				if (_dataFields == null)
					this.DataFields = new ASPNETFieldCollection(this);
				return _dataFields;
			}
			set
			{
				base.OnNotifyPropertyChanged<ASPNETFieldCollection>("DataFields", ref _dataFields, value);
			}
		}

		public ASPNETFieldCollection XmlFields
		{
			get
			{
				if (_xmlFields == null)
					this.XmlFields = new ASPNETFieldCollection(this);
				return _xmlFields;
			}
			set
			{
				base.OnNotifyPropertyChanged<ASPNETFieldCollection>("XmlFields", ref _xmlFields, value);
			}
		}

		/// <summary>
		/// Accepts and returns a list of contained object collections.
		/// </summary>
		protected override System.Collections.IEnumerable ContainedList
		{
			// These properties have no sibling list for unique naming.
			get
			{
				return null;
			}
		}

		#endregion
	}
}
