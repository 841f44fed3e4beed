/*
 * Hands a process instance and activity instance to preceding-rule code and collects the rule's
 * boolean outcome in PrecedingRule. The outcome starts true, so it stays passing unless the rule
 * sets it false. StringTable is read through the process definition. Disposal drops both
 * references and disconnects the object from remoting.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace SourceCode.KO
{
	/// <summary>
	/// Summary description for PrecedingRuleContext.
	/// </summary>
	public class PrecedingRuleContext : MarshalByRefObject, IDisposable
	{
		#region DataMembers
		internal ProcessInstance m_ProcInst;
		internal ActivityInstance m_ActInst;
		internal bool m_PrecRule;
		#endregion

		#region Readonly Properties
		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}
		public ActivityInstance ActivityInstance
		{
			get
			{
				return m_ActInst;
			}
		}
		#endregion

		#region Properties
		public bool PrecedingRule
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_PrecRule;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_PrecRule = value;
			}
		}
		#endregion

		#region ReadOnly Properties
		public StringTable StringTable
		{
			get
			{
				// Needs m_ProcInst, so it fails once DisposeData has set the reference to null.
				return m_ProcInst.m_Process.m_StringTable;
			}
		}
		#endregion

		#region Remoting
		public override Object InitializeLifetimeService()
		{
			// A null lease keeps the object alive for as long as remoting holds it when leases are
			// turned off.
			if (K2Server.m_MakeUseOfLeases == false)
				return null;
			return base.InitializeLifetimeService();
		}
		#endregion

		#region Construction/Destruction
		internal PrecedingRuleContext(ProcessInstance ProcInst, ActivityInstance ActInst)
		{
			m_ProcInst = ProcInst;
			m_ActInst = ActInst;
			// Defaults to true, so the result passes unless rule code sets it to false.
			m_PrecRule = true;
		}

		#region Dispose
		protected virtual void Dispose(bool bDisposing)
		{
			//Set large fields to null.
			DisposeData();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		internal void DisposeData()
		{
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_ActInst != null)
			{
				m_ActInst = null;
			}
			RemotingServices.Disconnect(this);
		}
		#endregion

		#endregion
	}

}
