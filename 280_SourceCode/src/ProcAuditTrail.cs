using System;
using System.Collections.Generic;

using SourceCode.Workflow;
using SourceCode.Data;
using SourceCode.KO;

#region Internal Classes
/// <summary>
/// One process-level audit record. The user and time come from the trail's Add, not from the
/// caller.
/// </summary>
internal class ProcAuditEntry
{
	#region Declarations

	/// <summary>
	/// The user who made this audit entry.
	/// </summary>
	public string m_User = null;

	/// <summary>
	/// The local date when this audit entry was added.
	/// </summary>
	public DateTime m_Date;

	/// <summary>
	/// The description of this audit entry.
	/// </summary>
	public string m_Description = null;
	#endregion
}

internal class ActAuditEntry
{
	#region Declarations

	/// <summary>
	/// The user who made this audit entry.
	/// </summary>
	public string m_User = null;

	/// <summary>
	/// The actiivity instance these audit entries belong to.
	/// </summary>
	public int m_ActInstID;

	/// <summary>
	/// The local date when this audit entry was added.
	/// </summary>
	public DateTime m_Date;

	/// <summary>
	/// The description of this audit entry.
	/// </summary>
	public string m_Description = null;
	#endregion
}

internal class FieldAuditEntry
{
	#region Declarations

	/// <summary>
	/// The user who made this audit entry.
	/// </summary>
	public string m_User = null;

	/// <summary>
	/// The location from which this audit was entered.
	/// </summary>
	public string m_Location;

	/// <summary>
	/// The local date when this audit entry was added.
	/// </summary>
	public DateTime m_Date;

	/// <summary>
	/// The field value that was regestered on the audit.
	/// </summary>
	public string m_Value;
	#endregion
}

/// <summary>
/// Audit entries for one process instance, held in memory in the order they were added.
/// </summary>
internal class ProcAuditTrail:IDisposable
{
	#region Declarations

	internal ProcessInstance m_ProcInst;
	internal List<ProcAuditEntry> m_Items;
	#endregion

	#region Public Methods

	public void Add(string descr)
	{
		ProcAuditEntry entry = new ProcAuditEntry();
		// The user is read from the process instance when the entry is made, so it records whoever
		// is set as the audit user at that moment.
		entry.m_User = m_ProcInst.m_RuntimeData.m_AuditUser;
		// Local time, not UTC, matching the field comments.
		entry.m_Date = DateTime.Now;
		entry.m_Description = descr;

		m_Items.Add(entry);
	}

	public void Clear()
	{
		m_Items.Clear();
	}

	public int Count
	{
		get
		{
			return m_Items.Count;
		}
	}

	public ProcAuditEntry this[int Index]
	{
		get
		{
			return m_Items[Index];
		}
	}
	#endregion

	#region Internal Methods

	internal ProcAuditTrail(ProcessInstance ProcInst)
	{
		m_ProcInst = ProcInst;
		m_Items = new List<ProcAuditEntry>();
	}
	#endregion

	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}
		else
		{
			ReleaseResources();
		}
	}

	void ReleaseResources()
	{
		// Drops the back reference to the process instance; any Add after this throws.
		if (m_ProcInst != null)
		{
			m_ProcInst = null;
		}
		// The local copy is used only for the IDisposable test. The loop below reads each entry
		// but changes nothing.
		List<ProcAuditEntry> items = m_Items;
		if (items != null)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				ProcAuditEntry item = m_Items[i];
			}
			m_Items.Clear();
			if (items is IDisposable)
			{
				((IDisposable)items).Dispose();
			}
			// After release, Count, the indexer and Clear throw because the list is null.
			m_Items = null;
		}
	}

	#region IDisposable Members

	public void Dispose()
	{
		// Dispose of unmanaged resources.
		Dispose(true);
		// Suppress finalization.
		GC.SuppressFinalize(this);
	}
	#endregion
}

internal class ActAuditTrail:IDisposable
{

	#region Declarations

	internal ProcessInstance m_ProcInst;
	internal List<ActAuditEntry> m_Items;
	#endregion

	#region Public Methods

	/// <summary>
	/// The activity instance id comes from the caller; the user and time are taken at the moment of
	/// the call.
	/// </summary>
	public void Add(int actinstid, string descr)
	{
		ActAuditEntry entry = new ActAuditEntry();
		entry.m_User = m_ProcInst.m_RuntimeData.m_AuditUser;
		entry.m_ActInstID = actinstid;
		entry.m_Date = DateTime.Now;
		entry.m_Description = descr;

		m_Items.Add(entry);
	}

	public void Clear()
	{
		m_Items.Clear();
	}

	public int Count
	{
		get
		{
			return m_Items.Count;
		}
	}

	public ActAuditEntry this[int Index]
	{
		get
		{
			return m_Items[Index];
		}
	}
	#endregion

	#region Internal Methods

	internal ActAuditTrail(ProcessInstance ProcInst)
	{
		m_ProcInst = ProcInst;
		m_Items = new List<ActAuditEntry>();
	}
	#endregion

	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}
		else
		{
			ReleaseResources();
		}
	}

	void ReleaseResources()
	{
		if (m_ProcInst != null)
		{
			m_ProcInst = null;
		}

		List<ActAuditEntry> items = m_Items;
		if (items != null)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				ActAuditEntry item = m_Items[i];
			}
			m_Items.Clear();
			if (items is IDisposable)
			{
				((IDisposable)items).Dispose();
			}
			m_Items = null;
		}
	}

	#region IDisposable Members

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	#endregion
}


internal class FieldAuditTrail:IDisposable
{
	#region Declarations

	internal ProcessInstance m_ProcInst;
	internal List<FieldAuditEntry> m_Items;
	#endregion

	#region Public Methods

	public void Add(string val)
	{
		FieldAuditEntry entry = new FieldAuditEntry();
		entry.m_User = m_ProcInst.m_RuntimeData.m_AuditUser;
		// Field entries also store the audit location, read from the process instance when the
		// entry is made.
		entry.m_Location = m_ProcInst.m_RuntimeData.m_AuditLocation;
		entry.m_Date = DateTime.Now;
		entry.m_Value = val;

		m_Items.Add(entry);
	}

	public void Clear()
	{
		m_Items.Clear();
	}

	public int Count
	{
		get
		{
			return m_Items.Count;
		}
	}

	public FieldAuditEntry this[int Index]
	{
		get
		{
			return m_Items[Index];
		}
	}
	#endregion

	#region Internal Methods

	internal FieldAuditTrail(ProcessInstance ProcInst)
	{
		m_ProcInst = ProcInst;
		m_Items = new List<FieldAuditEntry>();
	}
	#endregion

	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}
		else
		{
			ReleaseResources();
		}
	}

	void ReleaseResources()
	{
		if (m_ProcInst != null)
		{
			m_ProcInst = null;
		}
		List<FieldAuditEntry> items = m_Items;
		if (items != null)
		{
			for (int i = 0; i < m_Items.Count; i++)
			{
				FieldAuditEntry item = m_Items[i];
			}
			m_Items.Clear();
			if (items is IDisposable)
			{
				((IDisposable)items).Dispose();
			}
			m_Items = null;
		}
	}

	#region IDisposable Members

	public void Dispose()
	{
		// Dispose of unmanaged resources.
		Dispose(true);
		// Suppress finalization.
		GC.SuppressFinalize(this);
	}
	#endregion
}

#endregion
