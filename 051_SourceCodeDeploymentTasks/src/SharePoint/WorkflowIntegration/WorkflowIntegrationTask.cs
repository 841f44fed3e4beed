/*
 * Builds a workflow integration request from an XML settings resource and runs it through a
 * WorkflowIntegrationService as an MSBuild task step. Execute calls UpdateWorkflowIntegration,
 * which reads name/value nodes from the XML, resolves environment placeholders in server and site
 * values against CurrentEnvironment.Properties, and checks that both server names are present. The
 * service result is turned into build log output: the first error ends the run, and warnings and
 * info entries are logged. Every failure is caught in Execute and reported as a false return
 * rather than an exception.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.Authentication;
using SourceCode.Workflow.Common.WorkflowIntegration;
namespace SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration

{
    public class WorkflowIntegrationTask : DeploymentTask 
    {
        /// <summary>
        /// Passed unchanged as the third argument of service.Execute; stays false unless the
        /// CreateDependancies property is set.
        /// </summary>
        private bool _createDependancies = false;
                
        #region Constructor
        public WorkflowIntegrationTask()
            : base()
        {
        }

        #endregion

        #region Fields

        public bool CreateDependancies
        {
            get { return _createDependancies; }
            set { _createDependancies = value; }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Returns true when the service reports no errors. A service error, a missing required
        /// value or a parse failure in the settings all lead to the catch block and a false return.
        /// </summary>
        public override bool Execute()
        {
			LogNormal(Resource.msgLogMessage1);
            try
            {
                LogNormal(Resource.msgLogMessage2);

                WorkflowIntegrationService service = new WorkflowIntegrationService();

                // Settings are parsed before the service runs, so a malformed resource stops the
                // task before any deployment work starts.
                IntegrationObject integration = UpdateWorkflowIntegration();

                LogNormal(Resource.msgLogMessage3);
                service.Execute(integration,TestingMode, _createDependancies);

                if (service.DeploymentEventLog == null)
                {
                    LogNormal(Resource.msgLogMessage4);
                }
                else
                {
                    if (service.DeploymentEventLog.Errors.Count > 0)
                    {
                        // Only the first error is rethrown; it is caught by this method's own
                        // catch block, so any later errors are not logged.
                        throw service.DeploymentEventLog.Errors[0].Exception;
                    }
                    else
                    {
                        // A warning's own Message is replaced by its exception's message whenever
                        // one exists.
                        foreach (DeploymentEventLogEntry entry in service.DeploymentEventLog.Warnings)
                        {
                            string message = entry.Message;

                            if (entry.Exception != null && entry.Exception.Message != null)
                            {
                                message = entry.Exception.Message;
                            }

                            Log.LogWarning(string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, message, (SourceCode.Framework.ValidationError)null);
                           
                        }

                        // Info entries log only an exception message; an entry without one still
                        // writes an indented empty line.
                        foreach (DeploymentEventLogEntry entry in service.DeploymentEventLog.Info)
                        {
                            string message = string.Empty;

                            if (entry.Exception != null && entry.Exception.Message != null)
                            {
                                message = entry.Exception.Message;
                            }

                            Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, "     " + message + Environment.NewLine);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions tagged with this particular error code are reported with their
                // message alone; all others are logged with the full exception text, at high
                // importance and as a build error.
                if (ex.Data.Contains("ErrorCode") && ex.Data["ErrorCode"].ToString() == "77AAF8B1-B817-4904-B203-3D6119C05A28")
                {
                    Log.LogError(ex.Message);
					return false; 
				
                }
                else
                {

					LogHigh(Resource.errorTaskError + ex.ToString());
					Log.LogError(Resource.errorTaskError + ex.ToString());
					return false; 
                }

            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks up a child of the BuildTask node whose first attribute matches VariableName,
        /// ignoring case, and returns that node's second attribute. The first match wins. Any
        /// failure, such as a missing BuildTask node or a child with fewer than two attributes,
        /// yields an empty string instead of an exception.
        /// </summary>
        private string GetXMLVariableValue(string VariableName, XmlDocument xDoc)
        {
            try
            {

                XmlNode topNode = xDoc.SelectSingleNode("K2WorkflowIntegration/BuildTask");

                

                    foreach (XmlNode node in topNode.ChildNodes)
                    {

                        if (node.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
                        {
                            return node.Attributes[1].Value.ToString();
                        }
                    }
               
                return "";
            }

            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Same lookup as GetXMLVariableValue, but against the second child of the root element and
        /// with no catch. A root with fewer than two children therefore throws, and Execute reports
        /// it.
        /// </summary>
        private string GetTaskXMLVariableValue(string VariableName, XmlDocument xDoc)
        {

            XmlNode topNode = xDoc.SelectSingleNode("K2WorkflowIntegration");


            XmlNode Configuration = topNode.ChildNodes[1];

            foreach (XmlNode node in Configuration.ChildNodes)
            {

                if (node.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
                {
                    return node.Attributes[1].Value.ToString();
                }
            }
            
            return "";

        }

        /// <summary>
        /// Field order matters: WorkflowFullName needs WorkflowProcess to be set already, and
        /// CredCache needs the resolved SiteURL. Empty values for TargetType, FormsTechnology or
        /// the two boolean settings make Enum.Parse or bool.Parse throw.
        /// </summary>
        private IntegrationObject UpdateWorkflowIntegration()
        {
			
			IntegrationObject integration = new IntegrationObject();
           
            
            ADCredentials credentials = new ADCredentials();



			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(GetStringResource("WorkflowIntegrationSettings"));

			XmlElement nodTop = xmlDoc.DocumentElement;

			integration.TargetType = (TargetTypes)Enum.Parse(typeof(TargetTypes), GetXMLVariableValue("TargetType", xmlDoc));
			// Only these four values go through placeholder resolution; all other settings are
			// used exactly as read.
			integration.SiteURL = GetEnvironmentValue("SiteURL", GetXMLVariableValue("SiteURL", xmlDoc));
			integration.K2ServerName = GetEnvironmentValue("K2ServerName", GetXMLVariableValue("K2ServerName", xmlDoc));
			integration.K2ManagementServerName = GetEnvironmentValue("K2ManagementServerName", GetXMLVariableValue("K2ManagementServerName", xmlDoc));
			integration.AssociatedContentType = TasksContentType.CreateObject(GetXMLVariableValue("AssociatedContentType", xmlDoc));
			integration.AssociatedList = SourceCode.Workflow.Common.WorkflowIntegration.AssociatedSPList.CreateObject(GetXMLVariableValue("AssociatedSPList", xmlDoc));
			integration.AssociationName = GetXMLVariableValue("AssociationName", xmlDoc);
			integration.AssociationDescription = GetXMLVariableValue("AssociationDescription", xmlDoc);
			integration.TaskList = TasksList.CreateObject(GetXMLVariableValue("TaskList", xmlDoc));
			integration.HistoryList = SourceCode.Workflow.Common.WorkflowIntegration.AssociatedHistoryList.CreateObject(GetXMLVariableValue("HistoryList", xmlDoc));
			integration.StartOptions = WorkflowStartOptions.CreateObject(GetXMLVariableValue("StartOptions", xmlDoc));
			integration.WorkflowProcess = SourceCode.Workflow.Common.WorkflowIntegration.WorkflowProcess.CreateObject(GetXMLVariableValue("Process", xmlDoc));
			integration.AssociationForm = WorkflowFormEventItem.CreateObject(GetXMLVariableValue("AssociationForm", xmlDoc), "Association");
			integration.InstantiationForm = WorkflowFormEventItem.CreateObject(GetXMLVariableValue("InstantiationForm", xmlDoc), "Instantiation");
			integration.WebServicesSiteURL = GetEnvironmentValue("WebServicesSiteURL", GetXMLVariableValue("WebServicesSiteURL", xmlDoc));
			integration.WebSitePath = GetXMLVariableValue("WebSitePath", xmlDoc);
			integration.MetaData = GetXMLVariableValue("MetaData", xmlDoc);
			integration.WorkflowFullName = GetWorkflowFullName(integration);
			integration.Folio = GetXMLVariableValue("Folio", xmlDoc);
			integration.FormsTechnology = (FormsTechnologies)Enum.Parse(typeof(FormsTechnologies), GetXMLVariableValue("FormsTechnology", xmlDoc));
			integration.SetUserPermissionsOnStart = bool.Parse(GetXMLVariableValue("SetUserPermissionsOnStart", xmlDoc));
            integration.UpdateSiteAndListContentTypes = bool.Parse(GetXMLVariableValue("UpdateInheritedContentTypes", xmlDoc));
            // The credentials are looked up for the resolved site address, not the raw placeholder
            // text.
            integration.CredCache = credentials.GetCredentials(integration.SiteURL);

			// SelectNodes on the document with the root name matches at most the root element, so
			// this loop adds at most one task form.
			XmlNodeList ParentNodes = xmlDoc.SelectNodes("K2WorkflowIntegration");

			integration.TaskForms = new List<WorkflowFormEventItem>();

			foreach (XmlNode node in ParentNodes)
			{

				if (GetTaskXMLVariableValue("Task", xmlDoc) != "")
				{
					integration.TaskForms.Add(WorkflowFormEventItem.CreateObject(GetTaskXMLVariableValue("Task", xmlDoc), "Task"));
				}

			}

			// The server names are checked only after the whole object is built. A blank or
			// whitespace-only value throws a message naming the missing field.
			if (integration.K2ServerName.Trim() == string.Empty)
			{
				throw new Exception(Resource.errorFieldIsEmpty.Replace("{0}", "K2 Server Name"));
			}

			if (integration.K2ManagementServerName.Trim() == string.Empty)
			{
				throw new Exception(Resource.errorFieldIsEmpty.Replace("{0}", "K2 Management Server Name"));
			}

		  return integration;
        }

        /// <summary>
        /// Maps a setting name to its placeholder prefix and resolves it. This method is only
        /// called with the four names listed in the switch. If decoding throws, for example because
        /// the property key is absent, the raw value is returned unchanged.
        /// </summary>
        private string GetEnvironmentValue(string type, string value)
        {
            try
            {

                string str = string.Empty;
                switch (type)
                {
                    case "SiteURL":
                        str = @"{ArtifactLibraryFieldPart:SharePointSite:";
                        break;
                    case "K2ServerName":
                        str = @"{ArtifactLibraryFieldPart:K2Server:";
                        break;
                    case "K2ManagementServerName":
                        str = @"{ArtifactLibraryFieldPart:K2ManagementServer:";
                        break;
                    case "WebServicesSiteURL":
                        str = @"{ArtifactLibraryFieldPart:K2RuntimeService:";
                        break;
                }

                return DecodeArtifactLibFieldPartValue(value,str);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Replaces one placeholder with an environment property. For example,
        /// "a{ArtifactLibraryFieldPart:K2Server:Key}b" gives the token "Key" and becomes "a" +
        /// Properties["Key"] + "b". When the value starts with "Base64{ArtifactLibraryFieldPart:",
        /// the token is Base64-decoded to get the property key, and the whole "Base64{...}" text is
        /// replaced.
        /// </summary>
        private string DecodeArtifactLibFieldPartValue(string value, string artifactLibFieldPart)
        {

            string @return = string.Empty;

            string str2 = string.Empty;

            string str3 = string.Empty;

            bool flag = false;

            string str4 = "Base64{ArtifactLibraryFieldPart:";

            if (value.Contains(artifactLibFieldPart))
            {
               
               
                    // The prefix is widened to include "Base64", so the Replace call below also
                    // removes that prefix.
                    if (value.StartsWith(str4))
                    {
                        artifactLibFieldPart = "Base64" + artifactLibFieldPart;
                        flag = true;
                    }

                    // Splitting on the prefix and then on "}" isolates the token between them.
                    // Only the first occurrence is used to pick the key.
                    str2 = System.Text.RegularExpressions.Regex.Split(value, artifactLibFieldPart)[1];
                    str2 = System.Text.RegularExpressions.Regex.Split(str2, "}")[0];

                    if (flag)
                    {
                        str3 = SourceCode.Workflow.Common.Encoding.Base64.DecodeBase64ToString(str2);
                    }
                    else
                    {
                        str3 = str2;
                    }

                    // Every occurrence of that exact placeholder text is replaced by the same
                    // property value.
                    @return = value.Replace(artifactLibFieldPart + str2 + "}", CurrentEnvironment.Properties[str3]);

                
            }

            else
            {
                @return = value;
            }


            return @return;

            

        }

        private void LogNormal(string Message)
        {
            Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Normal, Message);
        }

        private void LogHigh(string Message)
        {
            Log.LogMessage(Microsoft.Build.Framework.MessageImportance.High, Message);
        }

        private void LogLow(string Message)
        {
            Log.LogMessage(Microsoft.Build.Framework.MessageImportance.Low, Message);
        }

        /// <summary>
        /// Joins the process folder path and name with a backslash. For example, folder "Proc\Sub"
        /// and name "Flow" give "Proc\Sub\Flow".
        /// </summary>
        private string GetWorkflowFullName(IntegrationObject integration)
        {
            return integration.WorkflowProcess.FolderPath + "\\" + integration.WorkflowProcess.Name;

        }

        #endregion

    }

}
