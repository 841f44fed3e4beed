/*
 * Publishes SOAP web methods for starting workflows, acting on tasks, looking up data, setting
 * permissions and deleting instances, and nearly all of them hand their arguments straight to
 * SharePointServiceFunctions. Methods whose helpers return XML text wrap it with
 * XmlExtensions.CreateXmlDocument and return an XmlDocument instead of a string.
 * ActionWFIWorklistItem is the one method that does its own work, unpacking a single XML message
 * into the arguments of ActionWFIntegrationWLI. As in ClientEventService, the constructor adds the
 * certificate callback and Dispose(true) removes it.
 */
#region Using

using System;
using System.Web;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.SqlClient;
using System.Collections; //For using ArrayList.
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Xsl;
using SourceCode.Workflow.RuntimeServices;
using SourceCode.Workflow.RuntimeServices.Functions;

#endregion

namespace SourceCode.Workflow.RuntimeServices
{
    /// <summary>
    /// Web service for SharePoint workflow integration
    /// </summary>
    [WebService(Namespace = "SourceCode.Workflow.WebServices")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

	public class SharePointService : WebService
    {

        #region Construction

        /// <summary>
        /// Each service instance adds one subscription to the process-wide callback list, and the
        /// matching removal is in Dispose.
        /// </summary>
        public SharePointService()
        {
            ServicePointManager.ServerCertificateValidationCallback += Certification.ValidateServerCertificate;
        }
        #endregion

        #region Methods

        [WebMethod]
        public int StartProcess(string k2ServerName, string Folio, string MetaDataDetail, string processName,
            string k2IntegrationDataXml, string processObjectXml, string k2ProcessXML, string clientUserLogon)
        {

            // The int result comes straight from StartWFIntegrationProcess and is returned to the
            // caller unchanged.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.StartWFIntegrationProcess(k2ServerName, Folio, MetaDataDetail,
                processName, k2IntegrationDataXml, processObjectXml, k2ProcessXML, clientUserLogon);
        
        }

        // Action a Workflow Worklist item with integration support
        [WebMethod]
        public void ActionWFIntegrationWorklistItem(string k2Server, string serialNr, string actionResult, string actionResponse,
            string k2IntegrationDataXml, bool finishItem, string instXML, string commentsXML, string clientUserLogon)
        {           
            // This is the same helper that ActionWFIWorklistItem reaches, so both entry points act
            // on a task the same way once their inputs are gathered.
            SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.ActionWFIntegrationWLI(k2Server, serialNr, actionResult,
                k2IntegrationDataXml, finishItem, instXML, commentsXML, clientUserLogon);
        }

        // Finish a Workflow Worklist item with integration support 
        [WebMethod]
        public void FinishWFIntegrationWorklistItem(string k2Server, string serialNr, string PlatForm, string defaultAction, string clientUserLogon)
        {
            // PlatForm and defaultAction are forwarded as given, and this method itself reads none
            // of its arguments.
            SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.FinishWFIntegrationWLI(k2Server, serialNr, PlatForm, defaultAction, clientUserLogon);       

        }

        //Receive an XML data stream from a SC SharePoint event
        [WebMethod]
        public void ActionWFIWorklistItem(string taskItemData)
        {
            //Use an XmlDocument to easily parse the XML data stream
            XmlDocument taskItemXML = SourceCode.Xml.XmlExtensions.CreateXmlDocument(taskItemData, false);

            //Retrieve node values
            string k2Server = taskItemXML.SelectSingleNode("/ItemData/K2Server").InnerText;
            // Every path is absolute from the ItemData root, and a missing node makes
            // SelectSingleNode return null so the property access throws. The message must
            // therefore carry all nine elements.
            string serialNr = taskItemXML.SelectSingleNode("/ItemData/Serial").InnerText;
            string actionResult = taskItemXML.SelectSingleNode("/ItemData/ActionResult").InnerText;
            string actionResponse = taskItemXML.SelectSingleNode("/ItemData/ActionResponse").InnerText;
            // InnerXml passes the child markup of IntegrationdData without its own tag, and the
            // element must be spelled exactly so in the message.
            string k2IntegrationDataXml = taskItemXML.SelectSingleNode("/ItemData/IntegrationdData").InnerXml;
            string instXML = taskItemXML.SelectSingleNode("/ItemData/TaskData").InnerXml;
            // OuterXml keeps the Comment element itself, so the helper receives
            // <Comment>...</Comment> rather than only its contents.
            string commentsXML = taskItemXML.SelectSingleNode("/ItemData/Comment").OuterXml;
            string clientUserLogon = taskItemXML.SelectSingleNode("/ItemData/ClientUserLogon").InnerText;

            //Finish is a boolean value, so we need to convert from xml datatype to boolean
            bool finish = Boolean.Parse(taskItemXML.SelectSingleNode("/ItemData/FinishTaskitem").InnerText);

            // Boolean.Parse above accepts only true or false in any letter case, so a
            // FinishTaskitem holding 1 or yes throws FormatException before this call.
            SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.ActionWFIntegrationWLI(k2Server, serialNr, actionResult,
                k2IntegrationDataXml, finish, instXML, commentsXML, clientUserLogon);

        }

        // Start a K2 processinstance
        [WebMethod(Description = "This method starts a K2 BelbeRa process instance")]
        public void StartSPEventProcess(string k2ServerName, string processName, string eventDetailXML, string folio, string metadatadetail, string sourceType)
        {
            SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.StartSPEventProcess(k2ServerName, processName, eventDetailXML, folio, metadatadetail, sourceType);
        }

        // The method is used to retrieve the actions for a specific user.
        [WebMethod(Description = "The method is used to retrieve the actions for a specific user.")]
        public XmlDocument GetK2Actions(string K2ServerName, string SerialNr)
        {

            // GetK2Actions yields a string that is turned into an XmlDocument here before it is
            // returned.
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument((SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetK2Actions(K2ServerName, SerialNr)), false);
        }

        [WebMethod]
        public XmlDocument GetK2ProcessComments(string k2Server, string serial)
        {

            // Comments for the task named by serial come back as text and get the same XmlDocument
            // wrapping.
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument(SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetK2ProcessComments(k2Server, serial), false);
        }


        // Retrieves process data
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow specific data.")]
        public XmlDocument GetProcessData(string K2ServerName, string ProcessName)
        {
            // Looks up data by process name only, while the GetK2ProcessData methods below take
            // the workflow name plus a user logon.
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument(SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetProcessData(K2ServerName, ProcessName), false);
        }

        // Retrieves process data 
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow specific data.")]
        public XmlDocument GetK2ProcessData(string K2ServerName, string K2WorkflowName, string ClientUserLogon)
        {
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument(SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetK2ProcessData(K2ServerName, K2WorkflowName, ClientUserLogon), false);
        }

        // Retrieves process data  for a specific task 
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow specific data.")]
        public XmlDocument GetK2ProcessDataForTask(string K2ServerName, string K2WorkflowName, string SerialNr, string ClientUserLogon)
        {
            // Calls the GetK2ProcessData overload that also takes SerialNr.
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument(SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetK2ProcessData(K2ServerName, K2WorkflowName, SerialNr, ClientUserLogon), false);
        }


        // Get a SmartObject Process
        [WebMethod(Description = "Get K2 Process Data")]
        public string GetK2Process(string K2Server, string UserName, string K2ProcessXml)
        {
            // Returns the helper's string as it is, without the XmlDocument wrapping used by the
            // data lookups.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetK2Process(K2Server, UserName, K2ProcessXml);
        }

        [WebMethod(Description = "Get a Worklist")]
        public ArrayList GetWorkListSharedUsers(string K2Server, string LoggedInUser, string SharedUser, string Serial, string MetaData)
        {
            // The ArrayList comes straight from the helper and is returned without any checks
            // here.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetWorkListSharedUsers(K2Server, LoggedInUser,  SharedUser,  Serial, MetaData);
        }

        [WebMethod(Description = "Get a Worklist Item")]
        public string GetK2WorkListItem(string K2Server, string UserName, string WorklistXml)
        {
            // Calls the same ClientEventServiceFunctions.GetWorkListItem as
            // ClientEventService.GetWorkListItem, so both services return the same result for the
            // same arguments.
            return ClientEventServiceFunctions.GetWorkListItem(K2Server, UserName, WorklistXml);
        }


        // Retrieves activity data
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow specific data.")]
        public XmlDocument GetActivityData(string K2ServerName, string SerialNr)
        {
            // Activity data is looked up by serial number alone and is wrapped like the other XML
            // results.
            return SourceCode.Xml.XmlExtensions.CreateXmlDocument(SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetActivityData(K2ServerName, SerialNr), false);
        }



        // Retrieves process xml field
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow XmlField.")]
        public string GetProcessXmlField(string K2ServerName, string ProcessName, string SerialNo, string XmlFieldName, string ClientUserLogon)
        {
            // Unlike the lookups above, the result is returned as a plain string.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetProcessXmlField(K2ServerName, ProcessName, SerialNo, XmlFieldName, ClientUserLogon);
        }

        // Retrieves process data field
        [WebMethod(Description = "Method used to retrieve K2 BelbeRa workflow XmlField.")]
        public string GetProcessDataField(string K2ServerName, string ProcessName, string SerialNo, string DataFieldName, string ClientUserLogon)
        {
            // Takes the same arguments as GetProcessXmlField, with DataFieldName naming the field,
            // and also returns a plain string.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.GetProcessDataField(K2ServerName, ProcessName, SerialNo, DataFieldName, ClientUserLogon);
        }

        [WebMethod]
        public bool SetUserPermissions(List<string> Users, string AdminRights, string StartRights, string ViewRights, string ViewPartRights, string ServerEventRights, string K2WorkflowFullName, string K2ServerString)
        {
            // Each rights value is passed as a string and the users as a list, and the bool result
            // comes from the helper.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.SetUserPermissions(Users, AdminRights, StartRights, ViewRights, ViewPartRights, ServerEventRights, K2WorkflowFullName, K2ServerString);
        }

        [WebMethod]
        public bool DeleteProcessInstance(string ProcessInstanceID, string K2ServerName, int K2ServerPort)
        {
            // The instance ID stays a string here, and the port is given separately from the
            // server name.
            return SourceCode.Workflow.RuntimeServices.Functions.SharePointServiceFunctions.DeleteProcessInstance(ProcessInstanceID, K2ServerName, K2ServerPort);
        }
                
        #endregion

        #region IDisposable Members

        // Remove the certificate validation callback
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Removal runs only for explicit disposal and comes after base cleanup, so
            // finalization leaves the callback registered.
            if (!disposing) return;
            ServicePointManager.ServerCertificateValidationCallback -= Certification.ValidateServerCertificate;
        }

        #endregion

    }

}
