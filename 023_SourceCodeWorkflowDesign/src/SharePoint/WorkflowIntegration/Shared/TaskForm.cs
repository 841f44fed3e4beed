/*
 * Holds the settings of a task form: its forms technology, source, page type, K2Field names and
 * paths, a form template, a URL, a task type and a default form type. The data travels along four
 * paths: OnLoad and OnSave against the persistence store, Clone for a copy with its own K2Field
 * and template objects, and GetXML paired with the static CreateObject for XML text. Persistence
 * keys and XML element names are separate vocabularies: FilePath, for example, is saved as
 * "TaskFormFilePath" but written to XML as "PagePath". Any rename must therefore be made on both
 * the writing and the reading side. The XML round trip loses data, because CreateObject ignores
 * the URN element and has no element for ContentTypeName.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{

	public class TaskForm : PersistableContainerObject
	{
		#region Declarations

		private FormsTechnologies _formsTechnology;
		private FormsSources _formsSource;
		private ASPXPageTypes _pageType;
		private K2Field _contentTypeName;
		private K2Field _name;
		private K2Field _filePath;
		private FormTemplateItem _formTemplateItem;
		private string _url;
		private K2Field _contentTypeID;
		private K2Field _assemblyPath;
		private int _taskType;
		private DefaultFormTypes _defaultFormType;

		#endregion

		#region Properties

		public FormsTechnologies FormsTechnology
		{
			get 
            { 
                return _formsTechnology; 
            }
			set { OnNotifyPropertyChanged("TaskFormFormsTechnology", ref _formsTechnology, value); }
		}

		public FormsSources FormsSource
		{
			get 
            { 
                return _formsSource; 
            }
			set { OnNotifyPropertyChanged("TaskFormFormsSource", ref _formsSource, value); }
		}

		public ASPXPageTypes PageType
		{
			get 
            { 
                return _pageType; 
            }
			set { OnNotifyPropertyChanged("TaskFormPageType", ref _pageType, value); }
		}

		public K2Field ContentTypeName
		{
			get
			{
				// Each K2Field and string getter creates an empty value through its setter when
				// the field is null, so reads never return null, even after Dispose has cleared
				// the fields.
				if (_contentTypeName == null) ContentTypeName = new K2Field();
				return _contentTypeName;
			}
			set { OnNotifyPropertyChanged("ContentTypeName", ref _contentTypeName, value); }
		}

		public K2Field Name
		{
			get
			{
				if (_name == null) Name = new K2Field();
				return _name;
			}
			// The notification and persistence key is "TaskFormName1", and OnLoad and OnSave use
			// that exact string, so all three must stay in step.
			set { OnNotifyPropertyChanged("TaskFormName1", ref _name, value); }
		}

		public K2Field FilePath
		{
			get
			{
				if (_filePath == null) FilePath = new K2Field();
				return _filePath;
			}
			set { OnNotifyPropertyChanged("TaskFormFilePath", ref _filePath, value); }
		}

		public FormTemplateItem FormTemplate
		{
			get
			{
				if (_formTemplateItem == null) FormTemplate = new FormTemplateItem();
				return _formTemplateItem;
			}
			// The notification key "FormTemplateItem" differs from the persistence key
			// "TaskFormTemplate" used by OnLoad and OnSave. URL and AssemblyPath have the same
			// split.
			set { OnNotifyPropertyChanged("FormTemplateItem", ref _formTemplateItem, value); }
		}

		public string URL
		{
			get
			{
				if (_url == null) URL = String.Empty;
				return _url;
			}
			set { OnNotifyPropertyChanged("URL", ref _url, value); }
		}

		public K2Field ContentTypeID
		{
			get
			{
				if (_contentTypeID == null) ContentTypeID = new K2Field();
				return _contentTypeID;
			}
			set { OnNotifyPropertyChanged("ContentTypeID", ref _contentTypeID, value); }
		}

		public K2Field AssemblyPath
		{
			get
			{
				if (_assemblyPath == null) AssemblyPath = new K2Field();
				return _assemblyPath;
			}
			set { OnNotifyPropertyChanged("AssemblyPath", ref _assemblyPath, value); }
		}

		public int TaskType
		{
			get
			{
				return _taskType;
			}
			set { OnNotifyPropertyChanged("TaskType", ref _taskType, value); }
		}

        /// <summary>
        /// Specifies if this  Form Type is a default form
        /// </summary>
        public DefaultFormTypes DefaultFormType
        {
            get
            {
                return _defaultFormType;
            }
            set { OnNotifyPropertyChanged("DefaultFormType", ref _defaultFormType, value); }
        }

		#endregion

		#region Constructors

		public TaskForm() : base()
		{
			// The template is a clone of a freshly built item rather than the item itself;
			// CreateObject does the same.
			FormTemplate = new FormTemplateItem().Clone<FormTemplateItem>();
			this.FormsTechnology = FormsTechnologies.InfoPath;
			this.FormsSource = FormsSources.None;
			this.PageType = ASPXPageTypes.K2Form;
			this.ContentTypeName = new K2Field();
			this.Name = new K2Field();
			this.FilePath = new K2Field();
			this.URL = String.Empty;
			this.AssemblyPath = new K2Field();
			this.TaskType = int.MinValue;
            this.DefaultFormType = DefaultFormTypes.None;
			this.ContentTypeID = new K2Field();
		}

		public TaskForm(PersistableContainerObject Parent)
			: this()
		{
			this.Container = Parent;
		}

		#endregion

		#region Methods

		#region PersistableContainerObject

		/// <summary>
		/// Every key is optional, and a missing one keeps the constructor default. Enums are read
		/// through GetPropertyAsEnum with their target type. TaskType comes back as a string, and
		/// int.Parse throws FormatException if it is not a whole number; a saved "-2147483648"
		/// restores int.MinValue.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("TaskFormFormsTechnology")) FormsTechnology = (FormsTechnologies)content.GetPropertyAsEnum("TaskFormFormsTechnology", typeof(FormsTechnologies));
			if (content.HasProperty("TaskFormPageType")) PageType = (ASPXPageTypes)content.GetPropertyAsEnum("TaskFormPageType", typeof(ASPXPageTypes));
			if (content.HasProperty("TaskFormFormsSource")) FormsSource = (FormsSources)content.GetPropertyAsEnum("TaskFormFormsSource", typeof(FormsSources));
			if (content.HasProperty("ContentTypeName")) ContentTypeName = (K2Field)content.GetPropertyAsPersistableObject("ContentTypeName");
			if (content.HasProperty("TaskFormName1")) Name = (K2Field)content.GetPropertyAsPersistableObject("TaskFormName1");
			if (content.HasProperty("TaskFormFilePath")) FilePath = (K2Field)content.GetPropertyAsPersistableObject("TaskFormFilePath");
			// The template is read with "as", so a stored object of another type becomes null, and
			// the getter then supplies a new template.
			if (content.HasProperty("TaskFormTemplate")) FormTemplate = content.GetPropertyAsPersistableObject("TaskFormTemplate") as FormTemplateItem;
			if (content.HasProperty("TaskFormURL")) URL = content.GetPropertyAsString("TaskFormURL");
			if (content.HasProperty("TaskFormAssemblyPath")) AssemblyPath = (K2Field)content.GetPropertyAsPersistableObject("TaskFormAssemblyPath");
            if (content.HasProperty("TaskFormDefaultFormType")) DefaultFormType = (DefaultFormTypes)content.GetPropertyAsEnum("TaskFormDefaultFormType", typeof(DefaultFormTypes));
			if (content.HasProperty("ContentTypeID")) ContentTypeID = (K2Field)content.GetPropertyAsPersistableObject("ContentTypeID");
			if (content.HasProperty("TaskType")) TaskType = int.Parse(content.GetPropertyAsString("TaskType"));
		}

		/// <summary>
		/// Technology, source, page type, task type and default form type are always written. The other values are
		/// skipped when null or empty, so loading leaves them at their defaults.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			content.SetProperty("TaskFormFormsTechnology", _formsTechnology);
			content.SetProperty("TaskFormFormsSource", _formsSource);
			content.SetProperty("TaskFormPageType", _pageType);
			content.SetProperty("TaskType", _taskType.ToString());
			// ContentTypeName is checked only for null, so an empty field is still written. Name,
			// FilePath, AssemblyPath and ContentTypeID, by contrast, are skipped when empty.
			if (_contentTypeName != null) content.SetProperty("ContentTypeName", _contentTypeName);
			if (!K2Field.IsNullOrEmpty(this._name)) content.SetProperty("TaskFormName1", _name);
			if (!K2Field.IsNullOrEmpty(_filePath)) content.SetProperty("TaskFormFilePath", _filePath);
			// The template only needs to be non-null to be written, and the constructor always
			// supplies one.
			if (_formTemplateItem != null) content.SetProperty("TaskFormTemplate", _formTemplateItem);
			if (!string.IsNullOrEmpty(_url)) content.SetProperty("TaskFormURL", _url);
			if (!K2Field.IsNullOrEmpty(this._assemblyPath)) content.SetProperty("TaskFormAssemblyPath", this._assemblyPath);
            content.SetProperty("TaskFormDefaultFormType", _defaultFormType);
			if (!K2Field.IsNullOrEmpty(_contentTypeID)) content.SetProperty("ContentTypeID", this._contentTypeID);
		}

		public override T Clone<T>()
		{
			// FormsSource is read through its property and FormsTechnology through its field; both
			// are plain enum copies.
			TaskForm o = base.Clone<TaskForm>();
			o.FormsSource = this.FormsSource;
			o.FormsTechnology = this._formsTechnology;

			// Each K2Field is cloned only when its field is non-empty, and the value is read back
			// through the property getter. An empty field leaves the copy with whatever base.Clone
			// produced.
			if (!K2Field.IsNullOrEmpty(_name))
				o.Name = Name.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(this._contentTypeName))
				o.ContentTypeName = ContentTypeName.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(this._contentTypeID))
				o.ContentTypeID = ContentTypeID.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_filePath))
				o.FilePath = FilePath.Clone<K2Field>();
			// This reads the FormTemplate getter, which creates a template when the field is null,
			// so the template is always cloned.
			if (FormTemplate != null)
				o.FormTemplate = FormTemplate.Clone<FormTemplateItem>();
			if (!K2Field.IsNullOrEmpty(this._assemblyPath))
				o.AssemblyPath = AssemblyPath.Clone<K2Field>();
			o.DefaultFormType = DefaultFormType;
			o.PageType = PageType;
			o.TaskType = TaskType;
			if (!string.IsNullOrEmpty(_url))
				o.URL = URL;
			return o as T;
		}

		protected override IEnumerable  ContainedList
		{
			// Returns null, so the container sees no child collection.
			get {
                return null;
            }
		}

		#endregion

		/// <summary>
		/// The six owned objects are disposed only when disposing is true, but their references are
		/// cleared in both cases. The getters then hand out new empty objects on the next read.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._name != null)
				{
					this._name.Dispose();
				}

				if (this._contentTypeName != null)
				{
					this._contentTypeName.Dispose();
				}

                if (this._contentTypeID != null)
                {
                    this._contentTypeID.Dispose();
                }

				if (this._filePath != null)
				{
					this._filePath.Dispose();
				}

				if (this._assemblyPath != null)
				{
					this._assemblyPath.Dispose();
				}

				if (this._formTemplateItem != null)
				{
					this._formTemplateItem.Dispose();
				}
			}

			this._name = null;
			this._contentTypeName = null;
            this._contentTypeID = null;
			this._filePath = null;
			this._assemblyPath = null;
			this._formTemplateItem = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Create a TaskForm from an Xml
		/// </summary>
		public static TaskForm CreateObject(string xml)
		{
			// Every element read below must exist under the root. SelectSingleNode returns null
			// for a missing one, and reading InnerText then throws NullReferenceException.
			// Enum.Parse throws ArgumentException for an unknown name, and int.Parse throws for a
			// non-numeric TaskType.
			XmlDocument document = new XmlDocument();
			TaskForm taskForm = new TaskForm();

			document.LoadXml(xml);

			// Element names follow GetXML, not the property names: "FormTechnology" for
			// FormsTechnology and "PagePath" for FilePath.
			taskForm.FormsSource = (FormsSources)Enum.Parse(typeof(FormsSources), document.DocumentElement.SelectSingleNode("FormsSource").InnerText);
			taskForm.FormsTechnology = (FormsTechnologies)Enum.Parse(typeof(FormsTechnologies), document.DocumentElement.SelectSingleNode("FormTechnology").InnerText);
			taskForm.PageType = (ASPXPageTypes)Enum.Parse(typeof(ASPXPageTypes), document.DocumentElement.SelectSingleNode("PageType").InnerText);
			taskForm.Name = new K2Field(new ValueTypePart(document.DocumentElement.SelectSingleNode("Name").InnerText));
			taskForm.FilePath = new K2Field(new ValueTypePart(document.DocumentElement.SelectSingleNode("PagePath").InnerText));
			// The URN element is never read, so the template is always a new empty item.
			// ContentTypeName keeps its constructor default because the XML carries nothing for
			// it.
			taskForm.FormTemplate = new FormTemplateItem().Clone<FormTemplateItem>();
			taskForm.URL = document.DocumentElement.SelectSingleNode("URL").InnerText;
			taskForm.AssemblyPath = new K2Field(new ValueTypePart(document.DocumentElement.SelectSingleNode("AssemblyPath").InnerText));
			taskForm.TaskType = int.Parse(document.DocumentElement.SelectSingleNode("TaskType").InnerText);
			taskForm.DefaultFormType = (DefaultFormTypes)Enum.Parse(typeof(DefaultFormTypes), document.DocumentElement.SelectSingleNode("DefaultFormType").InnerText);
			taskForm.ContentTypeID = new K2Field(new ValueTypePart(document.DocumentElement.SelectSingleNode("ContentTypeID").InnerText));

			return taskForm;
		}

		/// <summary>
		/// Gets the Xml for this task form
		/// </summary>
		public string GetXML()
		{
			StringWriter stringWriter = new StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

			// Enums are written with ToString, giving the member names that Enum.Parse in
			// CreateObject accepts. K2Field values are written as their DesignTimeValue.
			// WriteStartDocument is never called, so no XML declaration is emitted.
			xmlTextWriter.WriteStartElement("TaskForm");

			xmlTextWriter.WriteStartElement("FormsSource");
			xmlTextWriter.WriteValue(this.FormsSource.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("FormTechnology");
			xmlTextWriter.WriteValue(this.FormsTechnology.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("PageType");
			xmlTextWriter.WriteValue(this.PageType.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("Name");
			xmlTextWriter.WriteValue(this.Name.DesignTimeValue);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("PagePath");
			xmlTextWriter.WriteValue(this.FilePath.DesignTimeValue);
			xmlTextWriter.WriteEndElement();

			// The URN element is always written, and left empty when there is no template or the
			// template has no Xsn.
			xmlTextWriter.WriteStartElement("URN");
			if (FormTemplate != null && FormTemplate.Xsn != null)
			{
				xmlTextWriter.WriteValue(FormTemplate.Xsn.Urn);
			}
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("URL");
			xmlTextWriter.WriteValue(this.URL);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("AssemblyPath");
			xmlTextWriter.WriteValue(this.AssemblyPath.DesignTimeValue);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("TaskType");
			// The constructor default int.MinValue is written as "-2147483648", which int.Parse in
			// CreateObject turns back into the same value.
			xmlTextWriter.WriteValue(this.TaskType.ToString());
			xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("DefaultFormType");
            xmlTextWriter.WriteValue(this.DefaultFormType.ToString());
            xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("ContentTypeID");
			xmlTextWriter.WriteValue(this.ContentTypeID.DesignTimeValue);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
			return stringWriter.ToString();
		}

		#endregion

	}

}
