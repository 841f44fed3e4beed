/*
 * Lazily fetches a view-flow string: the first read of ViewFlow or GetViewFlow calls
 * LoadViewFlowInfo, which sends a LoadViewFlow call holding this object's saved state through the
 * connection and reads the returned string with Load.
 */
using System;
using System.Text;

namespace SourceCode.Workflow.Client
{
	public class ViewFlowBase
	{
		internal String m_ViewFlow;
		internal bool m_Loaded;
		internal IInternalConnection m_Connection;

		public String ViewFlow
		{
			get
			{
				if (!m_Loaded)
				{
					LoadViewFlowInfo();
				}
				return m_ViewFlow;
			}
			internal set
			{
				m_ViewFlow = value;
			}
		}
		internal ViewFlowBase(IInternalConnection con)
		{
			this.m_Loaded = false;
			this.m_Connection = con;
		}

		internal String GetViewFlow()
		{
			if (!m_Loaded)
			{
				LoadViewFlowInfo();
			}
			return m_ViewFlow;
		}

		internal void LoadViewFlowInfo()
		{
			Runtime.ArchiveX ar = null;
			try
			{
				if (!m_Loaded && m_Connection != null)
				{
					ar = new SourceCode.Workflow.Runtime.ArchiveX();

					ar.AddVersion(23);
					ar.AddString("LoadViewFlow");

					Save(ar);
					ar.Update();

					Load(m_Connection.CallFunction(ar));
				}
			}
			finally
			{

				if (ar != null)
				{
					((IDisposable)ar).Dispose();
				}
				// Set even when there is no connection or the call throws, so the fetch is tried
				// only once and later reads return whatever m_ViewFlow holds.
				m_Loaded = true;
			}
		}

		internal void Save(Runtime.ArchiveX ar)
		{
			ar.AddBool(m_Loaded);
			ar.AddString(m_ViewFlow);
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			m_Loaded = true;
			this.m_ViewFlow = ar.GetString();
		}

	}

}
