/*
 * Holds the settings of a history list tied to a workflow: title, GUID, description and whether to
 * create it. CreateObject fills them from a small XML fragment.
 */
using System;
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    public class AssociatedHistoryList
    {
        #region Variables

        private string _title = string.Empty;
        private Guid _id = Guid.Empty;
        private string _description = string.Empty;
        private bool _createNew = false;

        #endregion Variables

        #region Properties

        public string Title
        {
            get { return this._title; }
            set { this._title = value; }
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

        public AssociatedHistoryList()
        {
            this.Title = string.Empty;
            this.ID = Guid.Empty;
            this.Description = string.Empty;
            this.CreateNew = false;
        }

        #endregion Construction

        #region CreateObject

        /// <summary>
        /// Expects a HistoryList root with Title, ID, Description and CreateNew children. A missing
        /// element makes InnerText throw a NullReferenceException; ID must be a GUID string and
        /// CreateNew must be "true" or "false" in any letter case, or the Guid constructor or
        /// bool.Parse throws a FormatException.
        /// </summary>
        public static AssociatedHistoryList CreateObject(string xml)
        {
            AssociatedHistoryList oHistoryList = new AssociatedHistoryList();
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            oHistoryList.Title = oXmlDoc.SelectSingleNode("HistoryList/Title").InnerText;
            oHistoryList.ID = new Guid(oXmlDoc.SelectSingleNode("HistoryList/ID").InnerText);
            oHistoryList.Description = oXmlDoc.SelectSingleNode("HistoryList/Description").InnerText;
            oHistoryList.CreateNew = bool.Parse(oXmlDoc.SelectSingleNode("HistoryList/CreateNew").InnerText);

            return oHistoryList;
        }

        #endregion
    }
}
