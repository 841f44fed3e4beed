/*
 * Carries what a line rule evaluation works with: the process instance, the line instance and a
 * LineRule flag that starts as true. It is exposed as a remoting object, and disposing it drops
 * both references and disconnects it from remoting.
 */
using System;

namespace SourceCode.KO
{
	public class LineRuleContext : MarshalByRefObject, IDisposable 
	{
		internal ProcessInstance m_ProcInst;
		internal LineInstance m_LineInstance;
		internal bool m_LineRule;
  		
		public ProcessInstance ProcessInstance
		{
            [System.Diagnostics.DebuggerNonUserCode]
            get {return m_ProcInst ;}
        }

		public LineInstance LineInstance
		{
            [System.Diagnostics.DebuggerNonUserCode]
            get {return m_LineInstance ;}
        }

		public bool LineRule
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_LineRule;}
			[System.Diagnostics.DebuggerStepThrough()]
			set { m_LineRule = value;}
        }

        /// <summary>
        /// Reads through m_ProcInst, so it works only until Dispose clears that field.
        /// </summary>
        public StringTable StringTable
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_ProcInst.m_Process.m_StringTable; }
        }

        /// <summary>
        /// Returning null gives the remoted object an unlimited lifetime when leases are turned
        /// off; otherwise the default lease applies.
        /// </summary>
        public override object InitializeLifetimeService() 
		{ 
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;
		}//eof

		internal LineRuleContext (ProcessInstance ProcInst, LineInstance LineInst) 
		{
			m_ProcInst = ProcInst;
			m_LineInstance = LineInst;
			// LineRule starts as true and stays true unless the rule code sets it to false.
			m_LineRule = true;
		}//eoc

#region "Dispose logic for LineRuleContext and its members"
    private void DisposeManaged()
    {
        ReleaseMembers();

        GC.SuppressFinalize(this);
    }

    private void ReleaseMembers()
    {
		if (m_ProcInst != null)
		{
			m_ProcInst = null;
		}
		
		if (m_LineInstance != null)
		{
			m_LineInstance = null;
		}
		// After Disconnect, remote clients can no longer reach this object, and calls through an
		// existing proxy fail.
		System.Runtime.Remoting.RemotingServices.Disconnect(this);
    }
#endregion
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();				
			}
			else
				ReleaseMembers();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}//eoc
}//eon
