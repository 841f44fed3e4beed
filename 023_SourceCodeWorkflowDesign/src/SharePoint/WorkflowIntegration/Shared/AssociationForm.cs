using System;
using System.IO;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using d = SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// The AssociationForm class.
    /// </summary>
    public class AssociationForm : PersistableContainerObject
    {
        /// <summary>
        /// Name of the content key for the FormsTechnology.
        /// Data Type: FormsTechnologies
        /// Access: public
        /// </summary>
        public FormsTechnologies FormsTechnology
        {
            get { return this._formsTechnology; }
            // The notification name "FormsTechnology" is the same key that OnLoad and OnSave use
            // for this value.
            set { this.OnNotifyPropertyChanged("FormsTechnology", ref this._formsTechnology, value); }
        }

        /// <summary>
        /// The FormsSource to use for this association form.
        /// Name of the content key for the FormsSource.
        /// Data Type: FormsSources
        /// Access: public
        /// </summary>
        /// <value>FormsSources</value>
        public FormsSources FormsSource
        {
            get { return _formsSource; }
            // The name passed to the change notification is the same string used as the
            // serialization key in OnLoad and OnSave.
            set { OnNotifyPropertyChanged("AssociationFormFormsSource", ref _formsSource, value); }
        }

        /// <summary>
        /// The PageType to use for this association form.
        /// Name of the content key for the PageType.
        /// Data Type: ASPXPage
        /// Access: public
        /// </summary>
        /// <value>ASPXPageTypes</value>
        public ASPXPageTypes PageType
        {
            get { return _pageType; }
            set { OnNotifyPropertyChanged("AssociationFormPageType", ref _pageType, value); }
        }

        /// <summary>
        /// The Name of the Page, (i.e. Page1.aspx, Page1.xsn, etc...)
        /// Name of the content key for the Name.
        /// Data Type: string
        /// Access: public
        /// </summary>
        public K2Field Name
        {
            get
            {
                // An unset Name is created lazily through the setter. The first read therefore
                // raises a change notification, and the getter never returns null.
                if (_name == null)
                    Name = new K2Field();

                return _name;
            }
            set { OnNotifyPropertyChanged("AssociationFormName", ref _name, value); }
        }

        /// <summary>
        /// The Filepath of the Page
        /// Name of the content key for the PagePath.
        /// Data Type: string
        /// Access: public
        /// </summary>
        public K2Field PagePath
        {
            get
            {
                if (_pagePath == null)
                    PagePath = new K2Field();

                return _pagePath;
            }
            set { OnNotifyPropertyChanged("AssociationFormPagePath", ref _pagePath, value); }
        }

        /// <summary>
        /// The URL of the page (i.e. http://infopath/Page1.aspx)
        /// Name of the content key for the URL.
        /// Data Type: string
        /// Access: public
        /// </summary>
        public string URL
        {
            get
            {
                // The getter never returns null; an unset URL becomes an empty string on first
                // read.
                if (_url == null)
                    URL = string.Empty;

                return _url;
            }
            set { OnNotifyPropertyChanged("AssociationFormURL", ref _url, value); }
        }

        /// <summary>
        /// The URN that points to the FormTemplate Item.
        /// Name of the content key for the FormTemplate.
        /// Data Type: FormTemplateItem
        /// Access: public
        /// </summary>
        public d.FormTemplateItem FormTemplate
        {
            get
            {
                // An unset template is created lazily through the setter, so callers never receive
                // null from this getter.
                if (_formTemplate == null)
                    FormTemplate = new d.FormTemplateItem();

                return _formTemplate;
            }
            set { OnNotifyPropertyChanged("FormTemplate", ref _formTemplate, value); }
        }

        /// <summary>
        /// The AssemblyPath to use for this association form if the PageType is Custom
        /// Name of the content key for the AssemblyPath.
        /// Data Type: string
        /// Access: public
        /// </summary>
        /// <value>string</value>
        public K2Field AssemblyPath
        {
            get
            {
                // An unset AssemblyPath is created lazily as an empty K2Field on first read.
                if (_assemblyPath == null)
                    AssemblyPath = new K2Field();

                return _assemblyPath;
            }
            set { OnNotifyPropertyChanged("AssociationFormAssemblyPath", ref _assemblyPath, value); }
        }

        /// <summary>
        /// The DefaultPageSelection.
        /// Name of the content key for the DefaultPageSelection.
        /// Data Type: DefaultFormTypes
        /// Access: public
        /// </summary>
        public DefaultFormTypes DefaultFormType
        {
            get { return _defaultFormType; }
            set { OnNotifyPropertyChanged("AssociationDefaultFormType", ref _defaultFormType, value); }
        }

        /// <summary>
        /// The AssociationForm's default constructor.
        /// </summary>
        public AssociationForm()
        {
        }

        /// <summary>
        /// The AssociationForm's secondary constructor.
        /// </summary>
        /// <param name="Parent">The parent containing this association form.</param>
        public AssociationForm(PersistableContainerObject Parent)
            : this()
        {
            this.Container = Parent;
        }

        /// <summary>
        /// The OnLoad method for the AssociationForm class.
        /// This methods overrides the OnLoad method of the PersistableObject class.
        /// </summary>
        /// <param name="content">The ISerializationInfo interface.</param>
        /// <returns>System.Void</returns>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each key is read only if it is present. When content lacks a key, the property keeps
            // its current value.
            if (content.HasProperty("AssociationFormFormsSource"))
                FormsSource = (FormsSources)content.GetPropertyAsEnum("AssociationFormFormsSource", typeof(FormsSources));

            if (content.HasProperty("FormsTechnology"))
                FormsTechnology = (FormsTechnologies)content.GetPropertyAsEnum("FormsTechnology", typeof(FormsTechnologies));

            // The page type is parsed from its string form, unlike the other enums here.
            // Enum.Parse throws ArgumentException if the stored text is not a member name.
            if (content.HasProperty("AssociationFormPageType"))
                PageType = (ASPXPageTypes)Enum.Parse(typeof(ASPXPageTypes), content.GetPropertyAsString("AssociationFormPageType"));

            // The stored object replaces the whole K2Field. The cast throws InvalidCastException
            // if a different type was stored under this key.
            if (content.HasProperty("AssociationFormName"))
                Name = (K2Field)content.GetPropertyAsPersistableObject("AssociationFormName");

            if (content.HasProperty("AssociationFormPagePath"))
                PagePath = (K2Field)content.GetPropertyAsPersistableObject("AssociationFormPagePath");

            if (content.HasProperty("AssociationFormURL"))
                URL = content.GetPropertyAsString("AssociationFormURL");

            if (content.HasProperty("AssociationFormAssemblyPath"))
                AssemblyPath = (K2Field)content.GetPropertyAsPersistableObject("AssociationFormAssemblyPath");

            if (content.HasProperty("AssociationDefaultFormType"))
                DefaultFormType = (DefaultFormTypes)content.GetPropertyAsEnum("AssociationDefaultFormType", typeof(DefaultFormTypes));
        }

        /// <summary>
        /// The OnSave method for the AssociationForm class.
        /// This methods overrides the OnSave method of the PersistableObject class.
        /// </summary>
        /// <param name="content">The ISerializationInfo interface.</param>
        /// <returns>System.Void</returns>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Enum values are always written, even at their defaults, so OnLoad finds them on
            // every reload.
            content.SetProperty("AssociationFormFormsSource", this._formsSource);
            content.SetProperty("FormsTechnology", this._formsTechnology);
            content.SetProperty("AssociationFormPageType", this._pageType);

            // The backing fields are read directly so that saving never triggers lazy creation. An
            // unset field is left out of the content and keeps its default on load.
            if (this._name != null)
                content.SetProperty("AssociationFormName", this._name);

            if (this._pagePath != null)
                content.SetProperty("AssociationFormPagePath", this._pagePath);

            if (this._url != null)
                content.SetProperty("AssociationFormURL", this._url);

            if (this._assemblyPath != null)
                content.SetProperty("AssociationFormAssemblyPath", this._assemblyPath);

            content.SetProperty("AssociationDefaultFormType", this._defaultFormType);
        }

        /// <summary>
        /// The Clone method for the AssociationForm class.
        /// This method copies this instance of the AssociationForm class.
        /// </summary>
        /// <returns>T</returns>
        public override T Clone<T>()
        {
            // The base clone produces the copy, and the fields below are then set on it
            // explicitly.
            AssociationForm clone = ((AssociationForm)(base.Clone<AssociationForm>()));

            // A non-empty K2Field is cloned rather than shared, so editing the copy's path leaves
            // this form unchanged. An empty or unset path is left to the clone's own lazy default.
            if (!(K2Field.IsNullOrEmpty(this._assemblyPath)))
                clone.AssemblyPath = this.AssemblyPath.Clone<K2Field>();

            // Enum values are copied by value, so the copy and this form stay independent.
            clone.DefaultFormType = this.DefaultFormType;

            if (!(K2Field.IsNullOrEmpty(this._pagePath)))
                clone.PagePath = this.PagePath.Clone<K2Field>();

            clone.PageType = this.PageType;

            if (!string.IsNullOrEmpty(this._url))
                clone.URL = this.URL;

            return clone as T;
        }

        /// <summary>
        /// The Dispose method for the AssociationForm class.
        /// </summary>
        /// <returns>System.Void</returns>
        protected override void Dispose(bool disposing)
        {
            // Contained disposable objects are disposed only on an explicit call, because during
            // finalization they may already have been finalized.
            if (disposing)
            {
                if (this._assemblyPath != null)
                    this._assemblyPath.Dispose();

                if (this._pagePath != null)
                    this._pagePath.Dispose();

                if (this._formTemplate != null)
                    this._formTemplate.Dispose();
            }

            // References are dropped in both cases. Reading a property afterwards recreates an
            // empty value through its lazy getter.
            this._assemblyPath = null;
            this._pagePath = null;
            this._formTemplate = null;
            this._name = null;

            // Base disposal runs last, after this class has released its own fields.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The CreateObject method for the AssociationForm class.
        /// </summary>
        /// <param name="xml">The xml used to create the AssociationForm object</param>
        /// <returns>AssociationForm</returns>
        public static AssociationForm CreateObject(string xml)
        {
            // Each value is read from a single named node. If SelectSingleNode finds no match it
            // returns null, and the InnerText access then throws NullReferenceException.
            XmlDocument xmlDocument = new XmlDocument();
            AssociationForm form = new AssociationForm();

            // LoadXml throws XmlException on malformed input before any property is set.
            xmlDocument.LoadXml(xml);

            form.FormsSource = (FormsSources)Enum.Parse(typeof(FormsSources), xmlDocument.DocumentElement.SelectSingleNode("FormsSource").InnerText);
            form.PageType = (ASPXPageTypes)Enum.Parse(typeof(ASPXPageTypes), xmlDocument.DocumentElement.SelectSingleNode("PageType").InnerText);
            // Each text value is wrapped in a single ValueTypePart, so the resulting field holds a
            // literal design-time value.
            form.Name = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("Name").InnerText));
            form.PagePath = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("PagePath").InnerText));
            form.URL = xmlDocument.DocumentElement.SelectSingleNode("URL").InnerText;
            form.AssemblyPath = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("AssemblyPath").InnerText));
            // Values are parsed by enum member name. A name such as "NotSet" parses, while unknown
            // text throws ArgumentException.
            form.DefaultFormType = (DefaultFormTypes)Enum.Parse(typeof(DefaultFormTypes), xmlDocument.DocumentElement.SelectSingleNode("DefaultFormType").InnerText);

            return form;
        }

        /// <summary>
        /// The GetXML function for this class.
        /// </summary>
        /// <returns></returns>
        public string GetXML()
        {
            // The output has no XML declaration and a single AssociationForm root, with each child
            // element holding one value as text.
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlWrite = new XmlTextWriter(sw);

            xmlWrite.WriteStartElement("AssociationForm");

            xmlWrite.WriteStartElement("FormsSource");
            xmlWrite.WriteValue(this.FormsSource.ToString());
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("FormTechnology");
            xmlWrite.WriteValue(this.FormsTechnology.ToString());
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("PageType");
            xmlWrite.WriteValue(this.PageType.ToString());
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("Name");
            // Name, PagePath and AssemblyPath are read through their getters, which create empty
            // K2Fields when the value is unset.
            xmlWrite.WriteValue(this.Name.DesignTimeValue);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("PagePath");
            xmlWrite.WriteValue(this.PagePath.DesignTimeValue);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("URL");
            xmlWrite.WriteValue(this.URL);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("URN");
            // The FormTemplate getter never returns null, so the URN element is left empty only
            // when Xsn is null.
            if ((this.FormTemplate != null) && (this.FormTemplate.Xsn != null))
            {
                xmlWrite.WriteValue(this.FormTemplate.Xsn.Urn);
            }
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("AssemblyPath");
            xmlWrite.WriteValue(this.AssemblyPath.DesignTimeValue);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("DefaultFormType");
            xmlWrite.WriteValue(this.DefaultFormType.ToString());
            xmlWrite.WriteEndElement();

            // This closes the root element; all child elements have already been closed.
            xmlWrite.WriteEndElement();

            return sw.ToString();
        }

        /// <summary>
        /// The ContainedList property of the AssociationForm class.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            // This form exposes no list of child objects.
            get { return null; }
        }

        /// <summary>
        /// Private field to the FormsTechnology
        /// </summary>
        private FormsTechnologies _formsTechnology;

        /// <summary>
        /// Private field to the FormsSource
        /// </summary>
        private FormsSources _formsSource;

        /// <summary>
        /// Private field to PageType
        /// </summary>
        private ASPXPageTypes _pageType;

        /// <summary>
        /// Private field to Name
        /// </summary>
        private K2Field _name;

        /// <summary>
        /// Private field to PagePath
        /// </summary>
        private K2Field _pagePath;

        /// <summary>
        /// Private field to URL
        /// </summary>
        private string _url;

        /// <summary>
        /// Private field to FormTemplate
        /// </summary>
        private d.FormTemplateItem _formTemplate;

        /// <summary>
        /// Private field to AssemblyPath
        /// </summary>
        private K2Field _assemblyPath;

        /// <summary>
        /// Private field to DefaultFormType
        /// </summary>
        private DefaultFormTypes _defaultFormType;
    }
}
