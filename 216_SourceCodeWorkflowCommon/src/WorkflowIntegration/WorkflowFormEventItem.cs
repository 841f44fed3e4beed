using System;
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// One form entry (Start, Task, Complete or Error) read from the settings XML, naming the page
    /// or form to show for that event.
    /// </summary>
    public class WorkflowFormEventItem
    {
        #region Variables

        FormsSources _formsSource;

        /// <summary>
        /// The type of page to show, ascx, aspx or form.
        /// </summary>
        private ASPXPageTypes _pageType = ASPXPageTypes.ASCX;
        /// <summary>
        /// The Name of the file
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// The Path of the file
        /// </summary>
        private string _fagePath = string.Empty;
        /// <summary>
        /// The URN of the form
        /// </summary>
        private string _urn = string.Empty;
        /// <summary>
        /// The URL of the form
        /// </summary>
        private string _url = string.Empty;
        /// <summary>
        /// The AssemblyPath of the file
        /// </summary>
        private string _assemblyPath = string.Empty;

        /// <summary>
        /// The type of task form 
        /// </summary>
        private int _taskType;

        /// <summary>
        /// Identifies if it is the default form
        /// </summary>
        private DefaultFormTypes _defaultFormType;

        /// <summary>
        /// Identifies content type ID
        /// </summary>
        private string _contentTypeID = string.Empty;

        #endregion Variables

        #region Properties

        public FormsSources FormsSource
        {
            get { return this._formsSource; }
            set { this._formsSource = value; }
        }

        /// <summary>
        /// The type of page to show, ascx, aspx or form.
        /// </summary>
        public ASPXPageTypes PageType
        {
            get { return this._pageType; }
            set { this._pageType = value; }
        }
        /// <summary>
        /// The Name of the file.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        /// <summary>
        /// The Path of the file.
        /// </summary>
        public string PagePath
        {
            get { return this._fagePath; }
            set { this._fagePath = value; }
        }
        /// <summary>
        /// The URN of the form.
        /// </summary>
        public string URN
        {
            get { return this._urn; }
            set { this._urn = value; }
        }
        /// <summary>
        /// The URL of the form.
        /// </summary>
        public string URL
        {
            get { return this._url; }
            set { this._url = value; }
        }
        /// <summary>
        /// The AssemblyPath of the file.
        /// </summary>
        public string AssemblyPath
        {
            get { return this._assemblyPath; }
            set { this._assemblyPath = value; }
        }
        /// <summary>
        /// The Task form type.
        /// </summary>
        public int TaskType
        {
            get { return this._taskType; }
            set { this._taskType = value; }
        }
        /// <summary>
        /// Identifies if it is the default form
        /// </summary>
        public DefaultFormTypes DefaultFormType
        {
            get { return this._defaultFormType; }
            set { this._defaultFormType = value; }
        }

        /// <summary>
        /// The ID of the content type associated
        /// </summary>
        public string ContentTypeID
        {
            get { return this._contentTypeID; }
            set { this._contentTypeID = value; }
        }

        #endregion Properties

        #region Construction

        /// <summary>
        /// PageType starts as ASPX here, which overrides the ASCX field initialiser. FormsSource,
        /// TaskType and DefaultFormType keep their enum and int zero values.
        /// </summary>
        public WorkflowFormEventItem()
        {
            this.PageType = ASPXPageTypes.ASPX;
            this.Name = string.Empty;
            this.PagePath = string.Empty;
            this.URN = string.Empty;
            this.URL = string.Empty;
            this.AssemblyPath = string.Empty;
            this.ContentTypeID = string.Empty;
        }

        #endregion Construction

        #region CreateObject

        /// <summary>
        /// Create's an object based on the settings XML structure given the type of events you wish to load.
        /// </summary>
        /// <param name="xml">The settings XML data.</param>
        /// <param name="type">The type of form you wish to retreive: Start, Task, Complete, Error</param>
        /// <returns>returns the form event item read from the settings.</returns>
        public static WorkflowFormEventItem CreateObject(string xml, string type)
        {
            WorkflowFormEventItem oFormEvent = new WorkflowFormEventItem();
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);

            // FormsSource and ContentTypeID are optional elements. An older settings fragment
            // without them still loads, with FormsSource Unspecified and ContentTypeID empty.
            oFormEvent.FormsSource = FormsSources.Unspecified;
            if (oXmlDoc.SelectSingleNode(type + "Form/FormsSource") != null)
            {
                // Enum.Parse is case-sensitive and throws ArgumentException on a name that is not
                // defined.
                oFormEvent.FormsSource = (FormsSources)Enum.Parse(typeof(FormsSources), oXmlDoc.SelectSingleNode(type + "Form/FormsSource").InnerText);
            }

            // From here on the elements are required, and a missing one throws a
            // NullReferenceException. TaskType is never read from the XML and stays 0.
            oFormEvent.PageType = (ASPXPageTypes)Enum.Parse(typeof(ASPXPageTypes), oXmlDoc.SelectSingleNode(type + "Form/PageType").InnerText);
            oFormEvent.Name = oXmlDoc.SelectSingleNode(type + "Form/Name").InnerText;
            oFormEvent.PagePath = oXmlDoc.SelectSingleNode(type + "Form/PagePath").InnerText;
            oFormEvent.URL = oXmlDoc.SelectSingleNode(type + "Form/URL").InnerText;
            oFormEvent.URN = oXmlDoc.SelectSingleNode(type + "Form/URN").InnerText;
            oFormEvent.AssemblyPath = oXmlDoc.SelectSingleNode(type + "Form/AssemblyPath").InnerText;
            oFormEvent.DefaultFormType = (DefaultFormTypes)Enum.Parse(typeof(DefaultFormTypes), oXmlDoc.SelectSingleNode(type + "Form/DefaultFormType").InnerText);
            if (oXmlDoc.SelectSingleNode(type + "Form/ContentTypeID") != null)
                oFormEvent.ContentTypeID = oXmlDoc.SelectSingleNode(type + "Form/ContentTypeID").InnerText;
            return oFormEvent;
        }

        #endregion
    }
}
