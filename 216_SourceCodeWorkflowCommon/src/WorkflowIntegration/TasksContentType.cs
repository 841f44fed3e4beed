/*
 * Holds the settings of a task content type: name, identifier, description and whether to create
 * it. CreateObject fills them from a small XML fragment with a ContentType root.
 */
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    public class TasksContentType
    {
        #region Variables

        private string _name = string.Empty;
        private string _id = string.Empty;
        private string _description = string.Empty;
        private bool _createNew = false;

        #endregion Variables

        #region Properties

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public bool CreateNew
        {
            get { return this._createNew; }
            set { this._createNew = value; }
        }

        #endregion Properties

        #region Construction

        public TasksContentType()
        {
            this.Name = string.Empty;
            this.ID = string.Empty;
            this.Description = string.Empty;
            this.CreateNew = false;
        }

        #endregion Construction

        #region CreateObject

        public static TasksContentType CreateObject(string xml)
        {
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            TasksContentType oContentType = new TasksContentType();
            oContentType.Name = oXmlDoc.SelectSingleNode("ContentType/Name").InnerText;
            // ID is kept as the raw string, with no GUID parse, so any text is accepted. Every
            // element must exist, or InnerText throws a NullReferenceException, and CreateNew must
            // parse with bool.Parse.
            oContentType.ID = oXmlDoc.SelectSingleNode("ContentType/ID").InnerText;
            oContentType.Description = oXmlDoc.SelectSingleNode("ContentType/Description").InnerText;
            oContentType.CreateNew = bool.Parse(oXmlDoc.SelectSingleNode("ContentType/CreateNew").InnerText);

            return oContentType;
        }

        #endregion
    }
}
