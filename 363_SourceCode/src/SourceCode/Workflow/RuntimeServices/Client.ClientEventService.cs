/*
 * Exposes two SOAP web methods that pass worklist requests unchanged to
 * ClientEventServiceFunctions. Certificate checking by Certification.ValidateServerCertificate is
 * added for the lifetime of each service instance.
 */
#region Using

using System;
using System.Web.Services;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using SourceCode.Workflow.RuntimeServices;
using SourceCode.Workflow.RuntimeServices.Functions;

#endregion

namespace SourceCode.Workflow.RuntimeServices
{
    /// <summary>
    /// Web service for client event worklist items
    /// </summary>
    [WebService(Namespace = "SourceCode.Workflow.WebServices")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class ClientEventService : WebService
    {

        #region Construction

        public ClientEventService()
        {
            // ServicePointManager is process-wide, so every instance adds one more subscription,
            // and that subscription affects all outgoing TLS connections until its Dispose removes
            // it.
            ServicePointManager.ServerCertificateValidationCallback += Certification.ValidateServerCertificate;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns the bool produced by ClientEventServiceFunctions, and WorklistXml is passed
        /// through without being parsed here.
        /// </summary>
        [WebMethod(Description="Actions a Worklist item.")]

        public bool ActionWorkListItem(string K2Server, string UserName, string WorklistXml)
        {
            return ClientEventServiceFunctions.ActionWorkListItem(K2Server, UserName,WorklistXml);
        }

        [WebMethod(Description = "Get a Worklist Item")]
        public string GetWorkListItem(string K2Server, string UserName, string WorklistXml)
        {
            return ClientEventServiceFunctions.GetWorkListItem(K2Server, UserName, WorklistXml);
        }
        #endregion

        #region IDisposable Members

        // Remove the certificate validation callback
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
			// Unsubscribes only on explicit disposal, and base cleanup runs first in both cases.
			if(!disposing) return;
			ServicePointManager.ServerCertificateValidationCallback -= Certification.ValidateServerCertificate;
        }

        #endregion

    }//Classend
}

// end of class
