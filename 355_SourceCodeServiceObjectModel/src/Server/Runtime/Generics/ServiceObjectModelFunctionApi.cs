/*
 * Exposes a function-call and query API whose public methods, apart from SetConnection, forward to
 * a ServiceObjectModelServer instance. All of them except SetConnection and SetBackendDebug also
 * pass this item's communication information. The server reference is fetched from the
 * communication interface on first use and cached for every later call. The three CallFunction
 * overloads differ only in which parameter collections the caller supplies or gets back.
 */
using System.Security;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;
using SourceCode.ServiceObjectModel.Core.Remoting.Protocols;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using System.Data;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Generics
{
	/// <summary>
	/// Description of ServiceObjectModelFunctionApi.
	/// </summary>
	[ServiceObjectModelObject("inside.module.iNetRunner")]
	[ServiceObjectModelCommunicationMode("RFC")]
	public class ServiceObjectModelFunctionApi : SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.ServiceItem
	{
		#region Member Variables
		
		/// <summary>
		/// Cached server reference; it stays null until the ServiceObjectModelServer property is
		/// first read.
		/// </summary>
		private ServiceObjectModelServer			_ServiceObjectModelServer;

		#endregion

		#region Constructor

		public ServiceObjectModelFunctionApi()
		{
		}

		#endregion

		#region Private Interface

		private ServiceObjectModelServer			ServiceObjectModelServer
		{
			get
			{
				// The first read fetches the instance and stores it, so later calls reuse that
				// same object rather than asking the communication interface again.
				if (_ServiceObjectModelServer==null)
				{
					_ServiceObjectModelServer = this.GetCommunicationInterface().GetServiceObjectModelServerInstance();
				}
				return _ServiceObjectModelServer;
			}
		}

		#endregion

		#region Public Interface
		/// <summary>
		/// Does not touch the server; it passes the connection and login ticket on to the base
		/// class.
		/// </summary>
		public void SetConnection(RemotingConnection rc, string Loginticket)
		{
			this.SetClientRemotingConnection(rc, Loginticket);
		}

		public void SetBackendDebug(bool SwitchOn)
		{
			ServiceObjectModelServer.SetBackendDebug(SwitchOn);
		}

		public bool TestConnection()
		{
			return ServiceObjectModelServer.TestConnection(this.GetCommunicationInformation());
		}
		
		public bool CallFunction(string strFunctionName)
		{
			ParamStructureCollection imCol = new ParamStructureCollection();
			// No import parameters are sent (null), and the export collection is a local one that
			// is thrown away, so the caller gets only the success flag.
			return ServiceObjectModelServer.CallFunction(this.GetCommunicationInformation(), strFunctionName, null, ref imCol);
		}
		
		public bool CallFunction(string strFunctionName, ParamStructureCollection imCol)
		{
			// Exports are again gathered into a discarded local collection; use the ref overload
			// to read them.
			ParamStructureCollection exCol = new ParamStructureCollection();
			return ServiceObjectModelServer.CallFunction(this.GetCommunicationInformation(), strFunctionName, imCol, ref exCol);
		}
		
		public bool CallFunction(string strFunctionName, ParamStructureCollection imCol, ref ParamStructureCollection exCol)
		{
			// exCol is passed by ref, so the server may fill it or replace it with a different
			// collection.
			return ServiceObjectModelServer.CallFunction(this.GetCommunicationInformation(), strFunctionName, imCol, ref exCol);
		}
		
		public string GetLastXmlResponse()
		{
			return ServiceObjectModelServer.GetLastXMLString(this.GetCommunicationInformation());
		}

		public bool CommitWork()
		{
			return ServiceObjectModelServer.CommitWork(this.GetCommunicationInformation());
		}

		public bool Rollback()
		{
			return ServiceObjectModelServer.Rollback(this.GetCommunicationInformation());
		}


		public Usergroups SearchForQueries(FunctionFilter Filter, QuerySearchDeep SearchDeep)
		{
			return ServiceObjectModelServer.SearchForQueries(this.GetCommunicationInformation(), Filter, SearchDeep);
		}
		
		public SelectionOptionsCollection GetSelectionScreen(QueryInformation QueryInfo)
		{
			return ServiceObjectModelServer.GetQuerySelectionScreen(this.GetCommunicationInformation(), QueryInfo);
		}
		
		public DataTable GetQueryResultSet( QueryInformation QueryInfo, SelectionOptionsCollection SelectionFields, int MaxLines)
		{
			return ServiceObjectModelServer.GetQueryResultset(this.GetCommunicationInformation(), QueryInfo, SelectionFields, MaxLines);
		}

		public void LoadHelpvalues( QueryInformation QueryInfo, ref SelectionOptionsCollection SelectionFields)
		{
			// SelectionFields is passed by ref, so the caller's collection may be replaced by the
			// server.
			ServiceObjectModelServer.GetQueryHelpvalues(this.GetCommunicationInformation(), QueryInfo, ref SelectionFields);
		}

		#endregion
	}
}
