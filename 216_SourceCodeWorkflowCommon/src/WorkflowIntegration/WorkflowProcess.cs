/*
 * Holds where a workflow process lives: its name, project and folder path. CreateObject fills
 * these from a small XML fragment.
 */
using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    public class WorkflowProcess
    {
        #region Variables

        private string _name = string.Empty;
        private string _project = string.Empty;
        private string _folderPath = string.Empty;

        #endregion Variables

        #region Properties

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string Project
        {
            get { return this._project; }
            set { this._project = value; }
        }

        public string FolderPath
        {
            get { return this._folderPath; }
            set { this._folderPath = value; }
        }

        #endregion Properties

        #region Construction

        public WorkflowProcess()
        {
            this.Name = string.Empty;
            this.Project = string.Empty;
            this.FolderPath = string.Empty;
        }

        #endregion Construction

        #region CreateObject

        public static WorkflowProcess CreateObject(string xml)
        {
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            WorkflowProcess oProcess = new WorkflowProcess();
            // Reads three children of a Process root. A missing element makes InnerText throw a
            // NullReferenceException, and an empty element gives an empty string.
            oProcess.Name = oXmlDoc.SelectSingleNode("Process/Name").InnerText;
            oProcess.Project = oXmlDoc.SelectSingleNode("Process/Project").InnerText;
            oProcess.FolderPath = oXmlDoc.SelectSingleNode("Process/FolderPath").InnerText;

            return oProcess;
        }

        #endregion
    }
}
