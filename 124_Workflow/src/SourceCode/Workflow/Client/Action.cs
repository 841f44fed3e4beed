/*
 * Describes one action that can be taken on a worklist item and runs it on the server. Execute
 * builds a packet holding the connection version, the call name "Action", the item's client state,
 * the action name and a sync flag. It then reloads the item from the reply. The parameterless
 * overload passes false for the sync flag. SaveServer and LoadServer write and read the name,
 * metadata and batchable flag in that order.
 */
using System;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// An action object is an object that describes an action that can be taken on a worklist item.
	/// </summary>
	public class Action
	{
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		public string MetaData
		{
			get
			{
				return m_MetaData;
			}
		}

		public bool Batchable
		{
			get
			{
				return m_Batchable;
			}
		}

		public void Execute(bool Sync)
		{
			using (Runtime.ArchiveX packet = new Runtime.ArchiveX())
			{
				packet.AddVersion(m_WI.m_Connection.Version);
				packet.AddString("Action");
				m_WI.SaveClient(packet);
				packet.AddString(m_Name);
				packet.AddBool(Sync);
				packet.Update();
				using (Runtime.ArchiveX ar = m_WI.m_Connection.CallFunction(packet))
				{
					// A null reply leaves the item as it was. Otherwise the item refreshes itself
					// in place, through LoadClient for connection version 5 or later and LoadOld
					// below that.
					if (ar != null)
						if (m_WI.m_Connection.Version >= 5)
							m_WI.LoadClient(ar, false);
						else
							m_WI.LoadOld(ar, false);
                }
			}
		}

		public void Execute()
		{
			Execute(false);
		}

		internal string m_Name;
		internal string m_MetaData;
		internal bool m_Batchable;
		internal bool m_Denied;

		internal WorklistItem m_WI;
		internal Action(string name, string metadata, bool batchable)
		{
			m_Name = name;
			m_MetaData = metadata;
			m_Batchable = batchable;
		}

		internal Action(WorklistItem wi)
		{
			m_WI = wi;
			m_Name = "";
			m_MetaData = "";
			m_Batchable = false;
		}

		internal void SaveServer(Runtime.ArchiveX ar)
		{
			ar.AddString(m_Name);
			ar.AddString(m_MetaData);
			ar.AddBool(m_Batchable);
		}

		internal void LoadServer(Runtime.ArchiveX ar)
		{
			m_Name = ar.GetString();
			m_MetaData = ar.GetString();
			m_Batchable = ar.GetBool();
		}
	}
}
