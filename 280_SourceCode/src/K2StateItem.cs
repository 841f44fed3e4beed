/*
 * Holds a state value, an object id, the user it runs as and an in-memory object. Save writes only
 * the first three to an ArchiveX, so the object is never stored.
 */
using System;

using SourceCode.Workflow.Runtime;
using SourceCode.KO;

internal class K2StateItem : IDisposable
{
    public State m_State;
    public int m_ObjectID;

    public object m_Object;
    public string m_ExecutingUser;

	public K2StateItem(State St, object Obj, int ObjID, string m_ExecutingUser)
    {
        m_State = St;
        m_ObjectID = ObjID;
        m_Object = Obj;
        this.m_ExecutingUser = m_ExecutingUser;
	}

    public K2StateItem(State St, object Obj, int ObjID)
	{
		// Items made without a user run as this fixed name.
		const string CONST_K2_USERNAME = "K2Server";

        m_State = St;
        m_ObjectID = ObjID;
        m_Object = Obj;
        m_ExecutingUser = CONST_K2_USERNAME;
	}

	internal K2StateItem()
        : this(State.Start, null, 0)
	{
	}

    private void ClearObject()
    {
        if (m_Object != null)
            m_Object = null;
    }

	private void DisposeManaged()
	{
		if (m_Object != null)
			m_Object = null;
		GC.SuppressFinalize(this);
	}

    public void Save(ArchiveX ar)
    {
        ar.AddInt32((int)m_State);
        ar.AddInt32(m_ObjectID);
        ar.AddString(m_ExecutingUser);
    }

	/// <summary>
	/// Archives older than version 55 carry no user, so the name set by the constructor stays.
	/// </summary>
	public void Load(ArchiveX ar)
	{
		m_State = (State)ar.GetInt32();
		m_ObjectID = ar.GetInt32();
        if (ar.Version >= 55)
            m_ExecutingUser = ar.GetString();
	}

	/// <summary>
	/// Both paths only drop the reference to m_Object; nothing else is released.
	/// </summary>
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManaged();
        }
        else
        {
            ClearObject();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
