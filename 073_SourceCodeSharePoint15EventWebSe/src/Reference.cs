/*
 * Declares the WCF service contracts for SharePoint remote event receivers. The provisioning
 * contract and the remote-event contract each offer a two-way ProcessEvent that returns
 * SPRemoteEventResult, plus one-way variants. The remote-event contract adds a one-way call that
 * takes an extra data string. Warning 1591, about public members without XML comments, is turned
 * off for these declarations and restored at the end.
 */
#pragma warning disable 1591

namespace SourceCode.SharePoint15.Event.WebService {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/sharepoint/remoteapp/", ConfigurationName="K2WebApplicationWeb.IProvisioningEventService")]
    public interface IProvisioningEventService {
        
        /// <summary>
        /// The Action and ReplyAction strings must match what the caller sends; they are split only
        /// by string concatenation.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/sharepoint/remoteapp/IProvisioningEventService/ProcessEven" +
            "t", ReplyAction="http://schemas.microsoft.com/sharepoint/remoteapp/IProvisioningEventService/Proces" +
            "sEventResponse")]
        SPRemoteEventResult ProcessEvent(RemoteEventProperties properties);
        
        /// <summary>
        /// IsOneWay means there is no reply message, so the caller does not wait and the operation
        /// must return void.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://schemas.microsoft.com/sharepoint/remoteapp/IProvisioningEventService/Proc" +
            "essOneWayEvent")]
        void ProcessOneWayEvent(RemoteEventProperties properties);
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.microsoft.com/sharepoint/remoteapp/", ConfigurationName="K2WebApplicationWeb.IRemoteEventService")]
    public interface IRemoteEventService {
        
        /// <summary>
        /// Uses the same action shape as the provisioning contract, but under the
        /// IRemoteEventService contract path.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://schemas.microsoft.com/sharepoint/remoteapp/IRemoteEventService/ProcessEvent" +
            "", ReplyAction="http://schemas.microsoft.com/sharepoint/remoteapp/IRemoteEventService/ProcessEven" +
            "tResponse")]
        SPRemoteEventResult ProcessEvent(RemoteEventProperties properties);
        
        [global::System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://schemas.microsoft.com/sharepoint/remoteapp/IRemoteEventService/Proces" +
            "sOneWayEvent")]
        void ProcessOneWayEvent(RemoteEventProperties properties);
        
        /// <summary>
        /// A one-way call that takes the event properties plus a separate extraData string, with
        /// its own action name.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://schemas.microsoft.com/sharepoint/remoteapp/IRemoteEventService/Proces" +
            "sOneWayEvent14")]
        void ProcessOneWayEvent14(RemoteEventProperties properties, string extraData);
    }
}

#pragma warning restore 1591
