/*
 * Defines an escalation attached to a process, adding a back-reference to that process on top of
 * EscalationBase. Disposing clears that reference, and a finally block always runs the base
 * disposal afterwards, even if clearing throws.
 */
using System;

namespace SourceCode.KO
{
	public class ProcessEscalation : EscalationBase 
	{
		internal Process m_Process = null;		

		public ProcessEscalation() { }

#region "Dispose logic for ProcessEscalation and its members"
    private void DisposeManaged()
    {
        ReleaseMembers();
        System.GC.SuppressFinalize(this);
    }

    private void ReleaseMembers()
    {
        if (m_Process != null)
        {
            m_Process = null ;				
        }
    }
#endregion
#region "Public Properties"

		public Process Process
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Process;}
		}//eop

#endregion

		protected override void Dispose(bool disposing) 
		{
			if (disposing)		
			{
				try
				{
					DisposeManaged();
				}
				finally 
				{ 
					base.Dispose(true); 
				}
			}
			else
			{
				try
				{
					ReleaseMembers();
				}
				finally 
				{             
					base.Dispose(false);
				}
			}
		}
	}//eoc
}//eon
