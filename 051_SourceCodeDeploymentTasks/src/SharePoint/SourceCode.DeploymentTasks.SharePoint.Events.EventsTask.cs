/*
 * Runs as an MSBuild task that reads the embedded "EventsSettings" XML resource, turns it into an
 * EventsObject and passes that object to EventsService.Execute. UpdateEventsObject reads server
 * names and URLs through GetXMLVariableValue. It passes most of them through GetEnvValue, which
 * replaces {ArtifactLibraryFieldPart:...} placeholders with values from
 * CurrentEnvironment.Properties. Each child of the K2SharePointEvents build task becomes one
 * SharePoint event item, with its site URL resolved and credentials looked up for it. Execute
 * returns true when all of this finishes, and turns any exception into a logged error and a false
 * result.
 */
using System;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.IO;
using System.Collections.Generic;
using System.CodeDom;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.DeploymentTasks.SharePoint
{
    /// <summary>
    /// MSBuild entry point task for the SharePoint events deployment.
    /// </summary>
    public class EventsTask: DeploymentTask
    {
        #region Constructor
        
        public EventsTask()
            : base()
        {

        }

        #region Execute
        public override bool Execute()
        {
            LogNormal(Deployment.SharePoint.Events.EventsResources.logStartDeploymentTask);
            try
            {
                LogNormal(Deployment.SharePoint.Events.EventsResources.logRetrieveData);
                EventsService objService = new EventsService();
                EventsObject objEditService = UpdateEventsObject();
                LogNormal(Deployment.SharePoint.Events.EventsResources.logRetrieving);
                objService.Execute(objEditService);
                LogNormal(Deployment.SharePoint.Events.EventsResources.logCompletedDeploymentTask);
                return true;
            }
            catch (Exception ex)
            {
                // The exception text goes out twice: once as a high-importance message and once
                // through LogError, so MSBuild also records an error alongside the false return.
                LogHigh(Deployment.SharePoint.Events.EventsResources.logTaskError.Replace("{0}", ex.ToString()));
                Log.LogError(Deployment.SharePoint.Events.EventsResources.logTaskError.Replace("{0}", ex.ToString()));
                return false;
            }
        }

        private EventsObject UpdateEventsObject()
        {
            EventsObject ReturnEventsObject = new EventsObject();
            SourceCode.Workflow.Common.Authentication.ADCredentials objADCredentials = new SourceCode.Workflow.Common.Authentication.ADCredentials();
            XmlDocument objDoc = new XmlDocument();
            // With no resolver, loading the settings does not fetch external DTDs or entities.
            objDoc.XmlResolver = null;
            objDoc.LoadXml(GetStringResource("EventsSettings"));
            XmlElement root = objDoc.DocumentElement;
            ReturnEventsObject.K2ServerName = GetEnvValue(GetXMLVariableValue("K2ServerName", objDoc));
            ReturnEventsObject.K2ManagementServerName = GetEnvValue(GetXMLVariableValue("K2ManagementServerName", objDoc));
            ReturnEventsObject.SharePointServiceSiteURL = GetEnvValue(GetXMLVariableValue("SharePointServiceSiteURL", objDoc));
            // Unlike the server names and URLs above, the workflow name is used as written, with
            // no placeholder substitution.
            ReturnEventsObject.WorkflowFullName = GetXMLVariableValue("WorkflowFullName", objDoc);
            
            // Event items sit under a nested BuildTask whose Name attribute is K2SharePointEvents.
            // If that node is absent, SelectSingleNode returns null, the loop throws, and Execute
            // reports the failure.
            XmlNode EventsNode = objDoc.SelectSingleNode("K2Events/BuildTask/BuildTask[@Name='K2SharePointEvents']");
            ReturnEventsObject.SPEventItems = new List<SourceCode.Workflow.Common.SharePoint.Events.SharePointEventItem>();
            foreach (XmlNode objChildNode in EventsNode.ChildNodes)
            {                
                // Each child must carry a Value attribute, which CreateObject parses. The site URL
                // is resolved before the credential lookup so that the credentials match the real
                // URL, not the placeholder text.
                SourceCode.Workflow.Common.SharePoint.Events.SharePointEventItem objSPEvent = SourceCode.Workflow.Common.SharePoint.Events.SharePointEventItem.CreateObject(objChildNode.Attributes["Value"].InnerText);
                objSPEvent.SiteURL = GetEnvValue(objSPEvent.SiteURL);
                objSPEvent.CredCache = objADCredentials.GetCredentials(objSPEvent.SiteURL);
                ReturnEventsObject.SPEventItems.Add(objSPEvent);
            }
            return ReturnEventsObject;
        }

        /// <summary>
        /// Only the first placeholder family found is expanded, because the branches are an else-if
        /// chain. A value holding both SharePointSite and K2Server placeholders gets only its
        /// SharePointSite ones replaced. Example: "{ArtifactLibraryFieldPart:K2Server:Host}:5555"
        /// splits to "Host}:5555", then to the key "Host", and the whole placeholder is replaced
        /// with Properties["Host"]. Any exception, such as a null input or a failed lookup, returns
        /// the value as far as it was substituted at that point.
        /// </summary>
        private string GetEnvValue(string _value)
        {
            try
            {
                string sKey = "";
                if (_value.Contains("{ArtifactLibraryFieldPart:SharePointSite:"))
                {
                    while (_value.Contains("{ArtifactLibraryFieldPart:SharePointSite:"))
                    {
                        sKey = Regex.Split(_value, "{ArtifactLibraryFieldPart:SharePointSite:")[1];
                        sKey = Regex.Split(sKey, "}")[0];
                        _value = _value.Replace("{ArtifactLibraryFieldPart:SharePointSite:" + sKey + "}", CurrentEnvironment.Properties[sKey]);
                    }
                }
                else if (_value.Contains("{ArtifactLibraryFieldPart:K2Server:"))
                {
                    while (_value.Contains("{ArtifactLibraryFieldPart:K2Server:"))
                    {
                        sKey = Regex.Split(_value, "{ArtifactLibraryFieldPart:K2Server:")[1];
                        sKey = Regex.Split(sKey, "}")[0];
                        _value = _value.Replace("{ArtifactLibraryFieldPart:K2Server:" + sKey + "}", CurrentEnvironment.Properties[sKey]);
                    }
                }
                else if (_value.Contains("{ArtifactLibraryFieldPart:K2ManagementServer:"))
                {
                    while (_value.Contains("{ArtifactLibraryFieldPart:K2ManagementServer:"))
                    {
                        sKey = Regex.Split(_value, "{ArtifactLibraryFieldPart:K2ManagementServer:")[1];
                        sKey = Regex.Split(sKey, "}")[0];
                        _value = _value.Replace("{ArtifactLibraryFieldPart:K2ManagementServer:" + sKey + "}", CurrentEnvironment.Properties[sKey]);
                    }
                }
                //{ArtifactLibraryFieldPart:SharePointServiceSiteURL:ApprovalServiceSiteURL}
                else if (_value.Contains("{ArtifactLibraryFieldPart:SharePointServiceSiteURL:"))
                {
                    while (_value.Contains("{ArtifactLibraryFieldPart:SharePointServiceSiteURL:"))
                    {
                        sKey = Regex.Split(_value, "{ArtifactLibraryFieldPart:SharePointServiceSiteURL:")[1];
                        sKey = Regex.Split(sKey, "}")[0];
                        _value = _value.Replace("{ArtifactLibraryFieldPart:SharePointServiceSiteURL:" + sKey + "}", CurrentEnvironment.Properties[sKey]);
                    }
                }
                return _value;
            }
            catch
            {
                return _value;
            }
        }

        /// <summary>
        /// ASCII encoding turns every character outside the 7-bit range into '?', so the stream
        /// holds exactly one byte per character.
        /// </summary>
        private MemoryStream StringToStream(string StringToConvert)
        {
            byte[] array = new Byte[StringToConvert.Length];
            ASCIIEncoding encoding = new ASCIIEncoding();
            return new MemoryStream(encoding.GetBytes(StringToConvert));
        }

        /// <summary>
        /// Matches on the first attribute of each child of K2Events/BuildTask, whatever that
        /// attribute is called, ignoring case, and returns the child's second attribute. The first
        /// match wins, and an empty string means no match.
        /// </summary>
        private string GetXMLVariableValue(string VariableName, XmlDocument xDoc)
        {
            XmlNode Root = xDoc.SelectSingleNode("K2Events/BuildTask");
            foreach (XmlNode Child in Root.ChildNodes)
            {
                if (Child.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
                {
                    return Child.Attributes[1].Value.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Works like GetXMLVariableValue, but scans the children of the second child node of
        /// K2Events, picked by position rather than by name.
        /// </summary>
        private string GetTaskXMLVariableValue(string VariableName, XmlDocument xDoc)
        {
            XmlNode Root = xDoc.SelectSingleNode("K2Events");
            foreach (XmlNode Child in Root.ChildNodes[1].ChildNodes)
            {
                if (Child.Attributes[0].Value.ToString().ToLower().Equals(VariableName.ToLower()))
                {
                    return Child.Attributes[1].Value.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// These helpers map to MSBuild message importance levels, which decide at which logger
        /// verbosity the text appears.
        /// </summary>
        private void LogNormal(string Message)
        {
            Log.LogMessage(MessageImportance.Normal, Message);
        }

        private void LogHigh(string Message)
        {
            Log.LogMessage(MessageImportance.High, Message);
        }

        private void LogLow(string Message)
        {
            Log.LogMessage(MessageImportance.Low, Message);
        }
        #endregion
        #endregion
    }
}
