/*
 * Holds the settings of a workflow instantiation form: forms technology, forms source, ASPX page
 * type, name, page path, URL, InfoPath form template, assembly path and default form type.
 * Property setters route through OnNotifyPropertyChanged, and the reference-typed getters create
 * an empty value through their setter when the field is null. OnLoad and OnSave map each field to
 * its own serialization key. Clone, Dispose and CreateObject work on the same fields, and GetXML
 * turns the settings into a flat InstantiationForm XML element.
 */
using System;
using System.IO;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.WorkflowIntegration;
using d = SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class InstantiationForm : PersistableContainerObject
    {
        #region Private member fields

        /// <summary>
        /// Backing fields; the constructor gives every one a starting value, so a new instance
        /// begins with none null.
        /// </summary>
        private FormsTechnologies _formsTechnology;
        
        private FormsSources _formsSource;

        private ASPXPageTypes _pageType;

        private K2Field _name;

        private K2Field _pagePath;

        private string _url;

        private d.FormTemplateItem _formTemplate;

        private K2Field _assemblyPath;

        private DefaultFormTypes _defaultFormType;
        #endregion Private Member Fields

        #region Properties

        /// <summary>
        /// Gets or sets the FormTechnology
        /// </summary>
        public FormsTechnologies FormsTechnology
        {
            get { return this._formsTechnology; }
            // The change-notification names passed here ("FormsTechnology", "Name", "PagePath" and
            // so on) are separate from the keys used in OnLoad and OnSave, such as
            // "InstantiationFormName"; renaming one does not rename the other.
            set { this.OnNotifyPropertyChanged("FormsTechnology", ref this._formsTechnology, value); }
        }

        /// <summary>
        /// Gets or sets the FormsSource
        /// </summary>
        public FormsSources FormsSource
        {
            get { return _formsSource; }
            set { OnNotifyPropertyChanged("FormsSource", ref _formsSource, value); }
        }

        /// <summary>
        /// Gets or sets the PageType
        /// </summary>
        public ASPXPageTypes PageType
        {
            get { return _pageType; }
            set { OnNotifyPropertyChanged("PageType", ref _pageType, value); }
        }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public K2Field Name
        {
            // Reading Name never yields a null field: a null _name is replaced with an empty
            // K2Field through the setter, which raises a change notification on that first read.
            get
            {
                if (_name == null)
                    Name = new K2Field();

                return _name;
            }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the PagePath
        /// </summary>
        public K2Field PagePath
        {
            get
            {
                if(_pagePath == null)
                    PagePath = new K2Field();

                return _pagePath;
            }
            set { OnNotifyPropertyChanged("PagePath", ref _pagePath, value); }
        }

        /// <summary>
        /// Gets or sets the URL
        /// </summary>
        public string URL
        {
            // A null _url becomes string.Empty on first read, so callers and GetXML get "" rather
            // than null.
            get 
            {
                if(_url == null)
                    URL = string.Empty;

                return _url;
            }
            set { OnNotifyPropertyChanged("InstantiationFormURL", ref _url, value); }
        }

        /// <summary>
        /// Gets or sets the FormTemplate
        /// </summary>
        public d.FormTemplateItem FormTemplate
        {
            // Creates a template item on demand, so GetXML can read FormTemplate.Xsn without a
            // separate null check on the item.
            get
            { 
                if (_formTemplate == null)
                    FormTemplate = new d.FormTemplateItem();

                return _formTemplate; 
            }
            set { OnNotifyPropertyChanged("FormTemplate", ref _formTemplate, value); }
        }

        /// <summary>
        /// Gets or sets the AssemblyPath
        /// </summary>
        public K2Field AssemblyPath
        {
            get
            {       
                if (_assemblyPath == null)
                    AssemblyPath = new K2Field();

                return _assemblyPath; 
            }
            set { OnNotifyPropertyChanged("InstantiationFormAssemblyPath", ref _assemblyPath, value); }
        }

        /// <summary>
        /// Gets or sets the DefaultPageSelection
        /// </summary>
        public DefaultFormTypes DefaultFormType
        {
            get { return _defaultFormType; }
            set { OnNotifyPropertyChanged("DefaultFormType", ref _defaultFormType, value); }
        }
        #endregion

        /// <summary>
        /// Sets every property to a default, so OnLoad and CreateObject only have to overwrite what
        /// they find. For example, a new form reports FormsSource NotSet, FormsTechnology InfoPath
        /// and PageType DefaultPage.
        /// </summary>
        public InstantiationForm()
        {
            this.FormsSource = FormsSources.NotSet;
            this.FormsTechnology = FormsTechnologies.InfoPath;
            this.PageType = ASPXPageTypes.DefaultPage;
            this.Name = new K2Field();
            this.PagePath = new K2Field();
            this.FormTemplate = new d.FormTemplateItem().Clone<d.FormTemplateItem>();
            this.URL = string.Empty;
            this.AssemblyPath = new K2Field();
            this.DefaultFormType = DefaultFormTypes.NotSet;
        }

        /// <summary>
        /// Runs the default constructor first, so the defaults are in place before Container is set
        /// to the parent.
        /// </summary>
        public InstantiationForm(PersistableContainerObject Parent)
            : this()
        {
            this.Container = Parent;
        }

        #region PersisitableObject Overrides 

        /// <summary>
        /// Each key is applied only when present, so a missing key keeps the current value, which
        /// is the constructor default on a fresh instance. FormsTechnology uses the unprefixed key
        /// "FormsTechnology", matching the key OnSave writes.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("InstantiationFormFormsSource"))
                FormsSource = (FormsSources)content.GetPropertyAsEnum("InstantiationFormFormsSource", typeof(FormsSources));

            if (content.HasProperty("FormsTechnology"))
                FormsTechnology = (FormsTechnologies)content.GetPropertyAsEnum("FormsTechnology", typeof(FormsTechnologies));

            if (content.HasProperty("InstantiationFormPageType"))
                PageType = (ASPXPageTypes)content.GetPropertyAsEnum("InstantiationFormPageType", typeof(ASPXPageTypes));

            if (content.HasProperty("InstantiationFormName"))
                Name = (K2Field)content.GetPropertyAsPersistableObject("InstantiationFormName");

            if (content.HasProperty("InstantiationFormPagePath"))
                PagePath = (K2Field)content.GetPropertyAsPersistableObject("InstantiationFormPagePath");

            if (content.HasProperty("InstantiationFormTemplate"))
                FormTemplate = (d.FormTemplateItem)content.GetPropertyAsPersistableObject("InstantiationFormTemplate");

            if (content.HasProperty("InstantiationFormURL"))
                URL = content.GetPropertyAsString("InstantiationFormURL");

            if (content.HasProperty("InstantiationFormAssemblyPath"))
                AssemblyPath = (K2Field)content.GetPropertyAsPersistableObject("InstantiationFormAssemblyPath");

            if (content.HasProperty("InstantiationFormDefaultFormType"))
                DefaultFormType = (DefaultFormTypes)content.GetPropertyAsEnum("InstantiationFormDefaultFormType", typeof(DefaultFormTypes));
        }

        /// <summary>
        /// Mirrors OnLoad key for key. Enum fields are always written. Name and AssemblyPath are
        /// skipped when K2Field.IsNullOrEmpty holds, while PagePath, FormTemplate and URL are
        /// skipped only when null. A skipped key leaves the loaded object with its constructor
        /// default for that property.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("InstantiationFormFormsSource", this._formsSource);
            content.SetProperty("FormsTechnology", this._formsTechnology);
            content.SetProperty("InstantiationFormPageType", this._pageType);

            if (!K2Field.IsNullOrEmpty(this._name))
                content.SetProperty("InstantiationFormName", this._name);

            if (this._pagePath != null)
                content.SetProperty("InstantiationFormPagePath", this._pagePath);

            if (this._formTemplate != null)
                content.SetProperty("InstantiationFormTemplate", this._formTemplate);

            if (this._url != null)
                content.SetProperty("InstantiationFormURL", this._url);

            if (!K2Field.IsNullOrEmpty(this._assemblyPath))
                content.SetProperty("InstantiationFormAssemblyPath", this._assemblyPath);

            content.SetProperty("InstantiationFormDefaultFormType", this._defaultFormType);
        }

        /// <summary>
        /// Starts from base.Clone and then sets a few fields explicitly. AssemblyPath and PagePath
        /// get their own K2Field clones, so the copy does not hold the source's instances. Empty
        /// paths and an empty URL are not copied, leaving the clone's own values. Name,
        /// FormsSource, FormsTechnology and FormTemplate keep whatever base.Clone produced.
        /// </summary>
        public override T Clone<T>()
        {
            InstantiationForm clone = base.Clone<InstantiationForm>();

            if (!K2Field.IsNullOrEmpty(this._assemblyPath))
                clone.AssemblyPath = this.AssemblyPath.Clone<K2Field>();

            clone.DefaultFormType = this.DefaultFormType;

            if(!K2Field.IsNullOrEmpty(this._pagePath))
                clone.PagePath = this.PagePath.Clone<K2Field>();

            clone.PageType = this.PageType;

            if (!string.IsNullOrEmpty(this._url))
                clone.URL = this.URL;

            return clone as T;
        }

        /// <summary>
        /// Only when disposing is true are the owned K2Field and template objects disposed. The
        /// fields are nulled on both paths before the base class runs. _name is nulled but not
        /// disposed here. A later read of a nulled property creates a fresh empty value through its
        /// getter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._assemblyPath != null)
                    this._assemblyPath.Dispose();

                if (this._pagePath != null)
                    this._pagePath.Dispose();

                if (this._formTemplate != null)
                    this._formTemplate.Dispose();
            }

            this._assemblyPath = null;
            this._pagePath = null;
            this._formTemplate = null;
            this._name = null;

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Builds a form from the XML that GetXML writes, reading PageType, FormsSource, Name,
        /// PagePath, URL and AssemblyPath. For example,
        /// &lt;PageType&gt;DefaultPage&lt;/PageType&gt; parses to ASPXPageTypes.DefaultPage. The
        /// FormTechnology, URN and DefaultFormType elements are not read, so those values stay at
        /// the constructor defaults. A missing element makes SelectSingleNode return null, and
        /// reading InnerText then throws; an unknown enum name makes Enum.Parse throw.
        /// </summary>
        public static InstantiationForm CreateObject(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            InstantiationForm form = new InstantiationForm();

            xmlDocument.LoadXml(xml);

            form.PageType = (ASPXPageTypes)Enum.Parse(typeof(ASPXPageTypes), xmlDocument.DocumentElement.SelectSingleNode("PageType").InnerText);
            form.FormsSource = (FormsSources)Enum.Parse(typeof(FormsSources), xmlDocument.DocumentElement.SelectSingleNode("FormsSource").InnerText);
            // String values are wrapped in a K2Field holding a single ValueTypePart.
            form.Name = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("Name").InnerText));
            // The page path is read from the PagePath element that GetXML writes.
            form.PagePath = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("PagePath").InnerText));
            form.URL = xmlDocument.DocumentElement.SelectSingleNode("URL").InnerText;
            form.AssemblyPath = new K2Field(new ValueTypePart(xmlDocument.DocumentElement.SelectSingleNode("AssemblyPath").InnerText));

            return form;
        }

        /// <summary>
        /// The GetXML function for this class.
        /// </summary>
        /// <returns></returns>
        public string GetXML()
        {
            // Writes the element with no XML declaration; the StringWriter holds the result
            // returned at the end.
            StringWriter sw = new StringWriter();
            XmlTextWriter xmlWrite = new XmlTextWriter(sw);

            xmlWrite.WriteStartElement("InstantiationForm");

            xmlWrite.WriteStartElement("FormsSource");
            xmlWrite.WriteValue(this.FormsSource.ToString());
            xmlWrite.WriteEndElement();

            // The element name here is FormTechnology, without the s that the property name has.
            xmlWrite.WriteStartElement("FormTechnology");
            xmlWrite.WriteValue(this.FormsTechnology.ToString());
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("PageType");
            xmlWrite.WriteValue(this.PageType.ToString());
            xmlWrite.WriteEndElement();

            // Reading Name, PagePath and AssemblyPath through their getters creates empty K2Fields
            // if needed, so DesignTimeValue is read from a non-null object.
            xmlWrite.WriteStartElement("Name");
            xmlWrite.WriteValue(this.Name.DesignTimeValue);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("PagePath");
            xmlWrite.WriteValue(this.PagePath.DesignTimeValue);
            xmlWrite.WriteEndElement();

            xmlWrite.WriteStartElement("URL");
            xmlWrite.WriteValue(this.URL);
            xmlWrite.WriteEndElement();

            // The URN element is written in every case; it is left empty when the template has no
            // Xsn.
            xmlWrite.WriteStartElement("URN");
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

            // Closes the InstantiationForm root element opened above.
            xmlWrite.WriteEndElement();

            return sw.ToString();
        }

        /// <summary>
        /// Returns null, so this object reports no contained child objects to the container base
        /// class.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
