/*
 * Represents one stored state entry: an ID, an item state type, a definition ID and serialized
 * ArchiveX state. It is built either from a data reader row or from values passed in directly. Two
 * items are equal when the three identifiers match, whatever their state, and
 * ProcInstStateCollection.ContainsObject relies on this. The item owns its state and disposes it
 * on Dispose.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	public class ProcInstStateItem : MarshalByRefObject, IDisposable
	{

		private int m_ID;
		private ItemStateType m_ItemStateType;
		private int m_DefinitionID;
		private ArchiveX m_State;

		public override bool Equals(object obj) 
		{
			// Because the runtime types must match exactly, a derived instance never equals a base
			// instance, even when the identifiers match.
			if(obj != null && obj.GetType() == GetType())
			{
				if((((ProcInstStateItem)obj).ID == m_ID) && 
					(((ProcInstStateItem)obj).ItemStateType == m_ItemStateType) &&
					(((ProcInstStateItem)obj).DefinitionID == m_DefinitionID))
				{
                    return true;
				}				
			}
            return false;
		}//eop

		internal ProcInstStateItem(SqlDataReader reader)
		{
            if (reader == null)
                throw new ArgumentNullException("reader");

			// Columns are read by position: 0 is the ID, 1 the item type as a byte, 2 the
			// definition ID, and 3 the state through K2SqlShared.GetArchiveX. The query must
			// return them in that order.
			m_ID = reader.GetInt32(0);
			m_ItemStateType = (ItemStateType)reader.GetByte(1);
			m_DefinitionID = reader.GetInt32(2); 
			m_State = K2SqlShared.GetArchiveX(reader, 3);
		}//eop

		internal ProcInstStateItem(int id, ItemStateType itemStateType, int definitionId, ArchiveX state)
		{
            // Only the state is checked here; the identifiers accept any value.
            if (state == null)
                throw new ArgumentNullException("state");

			m_ID = id;
			m_ItemStateType = itemStateType;
			m_DefinitionID = definitionId;
			m_State = state;
		}//eon

#region "Dispose logic for ProcInstStateItem and its members"
    private void DisposeManaged()
    {
        ReleaseMembers();

        System.GC.SuppressFinalize(this);
    }

    private void ReleaseMembers()
    {
      // The ArchiveX is disposed through IDisposable, so the state must not be used after this
      // item has been disposed.
      if (m_State != null)
      {
        ((IDisposable)m_State).Dispose();
        m_State = null;
      }
      System.Runtime.Remoting.RemotingServices.Disconnect(this);
    }
#endregion
#region "Public Properties"

		internal int ID
		{
			get { return m_ID; }
		}//eop
		internal ItemStateType ItemStateType
		{
			get { return m_ItemStateType; }
		}//eop
		internal ArchiveX State
		{
			get { return m_State; }
		}//eop
		internal int DefinitionID
		{
			get { return m_DefinitionID; }
		}//eop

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
