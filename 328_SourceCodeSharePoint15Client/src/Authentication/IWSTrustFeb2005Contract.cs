/*
 * Declares a WCF contract that issues security tokens through one asynchronous Begin/End
 * operation, with messages encrypted and signed and tagged with the February 2005 WS-Trust issue
 * actions.
 */
namespace SourceCode.SharePoint15.Client.Authentication
{
    using System;
    using System.Net.Security;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The service contract used to issue security tokens with Trust February 2005.
    /// </summary>
    [ServiceContract]
    internal interface IWSTrustFeb2005Contract
    {
        [OperationContract(ProtectionLevel = ProtectionLevel.EncryptAndSign,
            Action = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue",
            ReplyAction = "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue",
            AsyncPattern = true)]
        IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state);

        /// <summary>
        /// Completes the call started by BeginIssue, taking that call's IAsyncResult.
        /// </summary>
        Message EndIssue(IAsyncResult asyncResult);
    }
}
