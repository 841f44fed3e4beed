using System.Xml;

namespace SourceCode.Workflow.Common.WorkflowIntegration
{
    /// <summary>
    /// Option object for the associated task list, filled from the TaskList settings fragment that
    /// the designer's task list writes.
    /// </summary>
    public class TasksList
    {
        private string _title = string.Empty;

        public string Title
        {
            get { return this._title; }
            set { this._title = value; }
        }

        /// <summary>
        /// A missing Title node makes InnerText throw a NullReferenceException.
        /// </summary>
        public static TasksList CreateObject(string xml)
        {
            TasksList oTaskList = new TasksList();
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            oTaskList.Title = oXmlDoc.SelectSingleNode("TaskList/Title").InnerText;
            return oTaskList;
        }
    }
}
