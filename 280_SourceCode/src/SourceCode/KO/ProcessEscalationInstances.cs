/*
 * A typed collection of one process instance's process escalation instances, filled from an
 * archive by Load.
 */
using System;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	internal class ProcessEscalationInstances : EscalationInstancesBase
	{

		internal ProcessInstance m_ProcInst;

		/// <summary>
		/// The typed indexer, Add and Find hide the base members and cast what the base returns to
		/// ProcessEscalationInstance.
		/// </summary>
		public new ProcessEscalationInstance this [int index]
		{
            [System.Diagnostics.DebuggerStepThrough()]
            get { return (ProcessEscalationInstance)base[index]; }
			}

		internal ProcessEscalationInstances(ProcessInstance procInst)
		{
			m_ProcInst = procInst;
		}

#region "Dispose logic for ProcessEscalationInstances and its members"
    private void DisposeManaged()
    {
        ReleaseMembers();
        System.GC.SuppressFinalize(this);
    }

    private void ReleaseMembers()
    {
		if (m_ProcInst != null)
		{
			m_ProcInst = null ;				
		}
    }
#endregion
		internal void Load(ArchiveX archive)
		{
			// The archive holds a count followed by that many serialized instances.
			int count = archive.GetInt32();
			int i = 0;

			for(i = 0 ; i < count ; ++i)
			{
				ProcessEscalationInstance pei = new ProcessEscalationInstance(m_ProcInst);
				pei.Load(archive);

				// Each instance is read in full even when it is dropped, so the archive position
				// stays aligned for the next record. Only instances reporting MustKeepState are
				// kept.
				if (pei.MustKeepState)				
				{
					Add(pei);
				}
			}

		}//eop

		internal new void Add(ProcessEscalationInstance instance)
		{
			base.Add(instance);
		}//eop

		internal new ProcessEscalationInstance Find(int id)
		{
			return (ProcessEscalationInstance)base.Find(id);			
		}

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
