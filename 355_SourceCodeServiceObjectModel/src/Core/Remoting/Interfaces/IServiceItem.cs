/*
 * Declares what a remote client can call on a service object: make new instances, read its
 * identity and backend connection details, call methods by name, and commit, roll back or hold its
 * connection.
 */
namespace SourceCode.ServiceObjectModel.Core.Remoting.Interfaces
{
	using System;

	using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
	using SourceCode.ServiceObjectModel.Server.Repository.Information;

	/// <summary>
	/// A service object a client reaches over remoting: the members ServiceItem offers its callers.
	/// </summary>
	public interface IServiceItem
	{
		IServiceItem CreateNewInstance();
		string GetUniqueIdentifier();
		BackendConnectionInformation GetCommunicationInformation();
		void SetClientRemotingConnection(RemotingConnection rc, string Loginticket);
		object[] ServiceObjectModelAsyncInvoke(object classname, string method, BackendConnectionInformation _ci, object[] parameter);
		/// <summary>
		/// Parameters is passed by ref so the callee can hand back a replaced array.
		/// </summary>
		void InvokeMethod(string MethodName, ref object[] Parameters);
		bool CommitWork();
		bool Rollback();
		void HoldConnection();
		void ReleaseConnection();
		bool SetSSOTicket(object SSOTicket);
	}
}
