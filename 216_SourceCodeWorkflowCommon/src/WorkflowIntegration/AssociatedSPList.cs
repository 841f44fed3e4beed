/*
 * Holds the settings of a list tied to a workflow: name, GUID, description and whether to create
 * it. CreateObject fills them from a small XML fragment.
 */
using System;
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    public class AssociatedSPList
    {
        #region Variables

        private string _name = string.Empty;
        private Guid _id = Guid.Empty;
        private string _description = string.Empty;
        private bool _createNew = false;

        #endregion Variables

        #region Properties

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public Guid ID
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

        public AssociatedSPList()
        {
            this.Name = string.Empty;
            this.ID = Guid.Empty;
            this.Description = string.Empty;
            this.CreateNew = false;
        }

        #endregion Construction

        #region CreateObject

        public static AssociatedSPList CreateObject(string xml)
        {
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            AssociatedSPList oHistoryList = new AssociatedSPList();
            // Name is read from the Title element. All four children must exist under an
            // AssociatedSPList root, ID must be a GUID string and CreateNew a boolean word, or
            // reading throws a NullReferenceException or FormatException.
            oHistoryList.Name = oXmlDoc.SelectSingleNode("AssociatedSPList/Title").InnerText;
            oHistoryList.ID = new Guid(oXmlDoc.SelectSingleNode("AssociatedSPList/ID").InnerText);
            oHistoryList.Description = oXmlDoc.SelectSingleNode("AssociatedSPList/Description").InnerText;
            oHistoryList.CreateNew = bool.Parse(oXmlDoc.SelectSingleNode("AssociatedSPList/CreateNew").InnerText);

            return oHistoryList;
        }

        #endregion
    }
}
