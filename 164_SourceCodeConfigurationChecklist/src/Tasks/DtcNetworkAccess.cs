/*
 * Reads the MSDTC registry settings for RPC security and network DTC access, and passes only when
 * every required setting is enabled. OnLoad must run first, because whether the machine is on a
 * domain decides which RPC security combination counts as correct. OnValidate stores each finding
 * in a field, and MyResult.GenerateView reads those fields to list the settings already enabled
 * and those still to enable. Repair changes nothing and only validates again.
 */
using Microsoft.Win32;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using System.Xml;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Checks to see if the network DTC access is available.
	/// </summary>
	/// <seealso cref="SourceCode.Configuration.Checklist.Model.Task"/>
	public class DtcNetworkAccess : Task
	{
		/// <summary>
		/// Findings of the last OnValidate run, read by the view; _isOnDomain instead comes from
		/// the is-on-domain attribute.
		/// </summary>
		private bool
			_incomingAuth,
			_networkAccess,
			_allowRemoteClients,
			_allowTransactions,
			_allowInbound,
			_allowOutbound,
			_isOnDomain;

		/// <summary>
		/// Initializes a new instance of the <see cref="DtcNetworkAccess"/> class.
		/// </summary>
		public DtcNetworkAccess() => Title = TaskResources.DTC_Title;

		/// <summary>
		/// Called when validating the instance. Validation should occur inside this method.
		/// </summary>
		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Start DtcNewWorkAccess Validate.");
			// OpenSubKey returns null for a missing key, and GetInteger then throws; GetInteger
			// also throws InvalidCastException if a value is not a DWORD.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC"))
			using (RegistryKey dtcKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC\Security"))
			{
				// Traced with a default of -1, so a missing value shows as -1 in the log.
				SC_Trace.Write("'allowOnlySecureRpcCalls' value: {0}", GetInteger(key, "AllowOnlySecureRpcCalls", -1));
				SC_Trace.Write("'fallbackToUnsecureRPCIfNecessary' value: {0}", GetInteger(key, "FallbackToUnsecureRPCIfNecessary", -1));
				SC_Trace.Write("'turnOffRpcSecurity' value: {0}", GetInteger(key, "TurnOffRpcSecurity", -1));

				// Two combinations pass: on a domain, AllowOnlySecureRpcCalls 0,
				// FallbackToUnsecureRPCIfNecessary 1 and TurnOffRpcSecurity 0; off a domain, 0, 0
				// and 1. Each default differs from the wanted value, so a missing value never
				// passes. For example, on a domain with FallbackToUnsecureRPCIfNecessary absent,
				// it reads 0 instead of 1 and the result is false.
				_incomingAuth
					= (GetInteger(key, "AllowOnlySecureRpcCalls", 1) == 0 && GetInteger(key, "FallbackToUnsecureRPCIfNecessary", 0) == 1 &&
					   GetInteger(key, "TurnOffRpcSecurity", 1) == 0 && _isOnDomain) ||
					  (GetInteger(key, "AllowOnlySecureRpcCalls", 1) == 0 && GetInteger(key, "FallbackToUnsecureRPCIfNecessary", 1) == 0 &&
					   GetInteger(key, "TurnOffRpcSecurity", 0) == 1 && !_isOnDomain);
                    
				// Each access flag counts only when its value is exactly 1; absent values read 0.
				_networkAccess = GetInteger(dtcKey, "NetworkDtcAccess", 0) == 1;
				_allowRemoteClients = GetInteger(dtcKey, "NetworkDtcAccessClients", 0) == 1;
				_allowTransactions = GetInteger(dtcKey, "NetworkDtcAccessTransactions", 0) == 1;
				_allowInbound = GetInteger(dtcKey, "NetworkDtcAccessInbound", 0) == 1;
				_allowOutbound = GetInteger(dtcKey, "NetworkDtcAccessOutbound", 0) == 1;

				SC_Trace.Write("'_isOnDomain' value: {0}", _isOnDomain);
				SC_Trace.Write("'_incomingAuth' value: {0}", _incomingAuth);
				SC_Trace.Write("'_networkAccess' value: {0}", _networkAccess);
				SC_Trace.Write("'_allowRemoteClients' value: {0}", _allowRemoteClients);
				SC_Trace.Write("'_allowTransactions' value: {0}", _allowTransactions);
				SC_Trace.Write("'_allowInbound' value: {0}", _allowInbound);
				SC_Trace.Write("'_allowOutbound' value: {0}", _allowOutbound);
			}
			// Passes only when RPC security matches and all five access flags are set.
			new MyResult(this, _incomingAuth &&
							   _networkAccess &&
							   _allowRemoteClients &&
                               _allowTransactions &&
							   _allowInbound &&
							   _allowOutbound);
			SC_Trace.WriteUnindent("End DtcNewWorkAccess Validate.");
		}

		/// <summary>
		/// Called when repairing the instance.
		/// </summary>
		protected override void OnRepair() => Validate();

		/// <summary>
		/// Gets the integer.
		/// </summary>
		/// <param name="this">The key.</param>
		/// <param name="name">The name.</param>
		/// <param name="def">The default.</param>
		/// <returns></returns>
		public static int GetInteger(RegistryKey @this
		                           , string name
		                           , int def) => (int)@this.GetValue(name, def);

		/// <summary>
		/// Called when loading the instance from xml. The resolvers should be loaded here.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="mgr">The XML namespace manager.</param>
		protected override void OnLoad(XmlElement element
		                             , XmlNamespaceManager mgr)
		{
                // bool.Parse accepts only true or false, ignoring case; any other text throws
                // FormatException.
                _isOnDomain = bool.Parse(new Resolver((XmlAttribute)element.SelectSingleNode("@is-on-domain")).ToString());
		    SC_Trace.Write("_isOnDomain = {0}", _isOnDomain);
		}

		/// <summary>
		/// Result class
		/// </summary>
		/// <seealso cref="SourceCode.Configuration.Checklist.Model.Result" />
		public class MyResult : Result
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="MyResult"/> class.
			/// </summary>
			/// <param name="parent">The parent.</param>
			/// <param name="success">if set to <c>true</c> [success].</param>
			public MyResult(Task parent
						  , bool success)
				: base(parent, success) => Initialize();

			/// <summary>
			/// Method called to generate the view.
			/// </summary>
			/// <param name="view">The view.</param>
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				DtcNetworkAccess task = (DtcNetworkAccess)Parent;
				if (IsSuccess)
				{
					view.CreateText(Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText(TaskResources.DTC_Pass);
				}
				else
				{
					if (IsWarning)
						view.CreateText(Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
					else
						view.CreateText(Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
					view.CreateText(TaskResources.DTC_Fail);

					// First list: settings already enabled, each with a short code. The
					// transactions flag appears in neither list.
					if (task._networkAccess || task._allowRemoteClients || task._allowInbound || task._allowOutbound ||
						task._incomingAuth)
					{
						view.CreateText(TaskResources.DTC_Check).IsBold = true;
						IList dataList = view.CreateDataList();
						if (task._networkAccess)
							dataList.Add(TaskResources.DTC_NetworkAccess, "NA");
						if (task._allowRemoteClients)
							dataList.Add(TaskResources.DTC_AllowRemoteClients, "RC");
						if (task._allowInbound)
							dataList.Add(TaskResources.DTC_AllowInbound, "IN");
						if (task._allowOutbound)
							dataList.Add(TaskResources.DTC_AllowOutbound, "OUT");
						// The authentication line uses the domain or non-domain wording, matching
						// the combination checked in OnValidate.
						if (task._incomingAuth && task._isOnDomain)
							dataList.Add(TaskResources.DTC_IncomingAuth, "AU");
                        if (task._incomingAuth && !task._isOnDomain)
                            dataList.Add(TaskResources.DTC_IncomingAuth_NonAd, "AU");
                    }
						
					// Second list: settings still to enable, shown whenever any of them is off.
					if (!task._networkAccess || !task._allowRemoteClients || !task._allowInbound || !task._allowOutbound ||
						!task._incomingAuth)
					{
						view.CreateText(TaskResources.DTC_Uncheck).IsBold = true;
						IList dataList = view.CreateDataList();
						if (!task._networkAccess)
							dataList.Add(TaskResources.DTC_NetworkAccess, "NA");
						if (!task._allowRemoteClients)
							dataList.Add(TaskResources.DTC_AllowRemoteClients, "RC");
						if (!task._allowInbound)
							dataList.Add(TaskResources.DTC_AllowInbound, "IN");
						if (!task._allowOutbound)
							dataList.Add(TaskResources.DTC_AllowOutbound, "OUT");
                        if (!task._incomingAuth && task._isOnDomain)
                            dataList.Add(TaskResources.DTC_IncomingAuth, "AU");
                        if (!task._incomingAuth && !task._isOnDomain)
                            dataList.Add(TaskResources.DTC_IncomingAuth_NonAd, "AU");
                    }
				}
			}
		}
	}
}
