/*
 * Holds five flags that decide how a workflow may start: manually, with list permissions, on item
 * creation, on item change or on major check-in. CreateObject fills them from a StartOptions XML
 * fragment.
 */
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    public class WorkflowStartOptions
    {
        #region Variables

        /// <summary>
        /// No constructor is defined, so a new instance has every flag false until CreateObject or
        /// the setters change it.
        /// </summary>
        private bool _allowStartManually = false;
        private bool _requireManageListPermission = false;
        private bool _allowStartOnItemCreated = false;
        private bool _allowStartOnItemChanged = false;
        private bool _allowStartOnMajorCheckIn = false;

        #endregion Variables

        #region Properties

        public bool AllowStartManually
        {
            get { return this._allowStartManually; }
            set { this._allowStartManually = value; }
        }

        public bool RequireManageListPermission
        {
            get { return this._requireManageListPermission; }
            set { this._requireManageListPermission = value; }
        }

        public bool AllowStartItemCreated
        {
            get { return this._allowStartOnItemCreated; }
            set { this._allowStartOnItemCreated = value; }
        }

        public bool AllowStartItemChanged
        {
            get { return this._allowStartOnItemChanged; }
            set { this._allowStartOnItemChanged = value; }
        }

        public bool AllowStartOnMajorCheckIn
        {
            get { return this._allowStartOnMajorCheckIn; }
            set { this._allowStartOnMajorCheckIn = value; }
        }

        #endregion Properties

        #region CreateObject

        public static WorkflowStartOptions CreateObject(string xml)
        {
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            WorkflowStartOptions oWFStart = new WorkflowStartOptions();
            // All five elements are required and must parse with bool.Parse, or a
            // NullReferenceException or FormatException is thrown. RequireManageListPermission is
            // read from the ManualPermissions element, and the AllowStartItem properties from the
            // AllowStartOnItem elements.
            oWFStart.AllowStartManually = bool.Parse(oXmlDoc.SelectSingleNode("StartOptions/AllowStartManually").InnerText);
            oWFStart.RequireManageListPermission = bool.Parse(oXmlDoc.SelectSingleNode("StartOptions/ManualPermissions").InnerText);
            oWFStart.AllowStartItemCreated = bool.Parse(oXmlDoc.SelectSingleNode("StartOptions/AllowStartOnItemCreated").InnerText);
            oWFStart.AllowStartItemChanged = bool.Parse(oXmlDoc.SelectSingleNode("StartOptions/AllowStartOnItemChanged").InnerText);
            oWFStart.AllowStartOnMajorCheckIn = bool.Parse(oXmlDoc.SelectSingleNode("StartOptions/AllowStartOnMajorCheckIn").InnerText);

            return oWFStart;
        }

        #endregion
    }
}
