/*
 * Holds state items and turns them into SQL Server data records, one per item, for sending to the
 * database. Items are added one at a time and can be enumerated directly. The collection owns its
 * items: Dispose disposes each one, empties and drops the list, and disconnects the collection
 * from remoting. After that, Count and enumeration no longer work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.SqlServer.Server;

namespace SourceCode.KO
{
	public class ProcInstStateCollection : MarshalByRefObject, IEnumerable<ProcInstStateItem>, IDisposable
	{
		private List<ProcInstStateItem> m_Items = new List<ProcInstStateItem>();

        public virtual IEnumerator<ProcInstStateItem> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

		internal ProcInstStateCollection()
		{
		}//eop

#region "Dispose logic for ProcInstStateCollection and its members"
    private void DisposeManaged()
    {
        ReleaseMembers();

        System.GC.SuppressFinalize(this);
    }

    private void ReleaseMembers()
    {
		if (m_Items != null)
		{
			// Iterating as IDisposable disposes each owned item, which in turn disposes that
			// item's ArchiveX state.
			foreach(IDisposable disposableItem in m_Items)
			{
				if (disposableItem != null)
				{
					disposableItem.Dispose();
				}
			}
			m_Items.Clear();
			IDisposable disposableObj = m_Items as IDisposable;
			if (disposableObj != null)
			{
				disposableObj.Dispose() ;
			}
			
			m_Items = null ;
		}

		System.Runtime.Remoting.RemotingServices.Disconnect(this);
    }
#endregion
#region "Public methods/funcs/procs"

		/// <summary>
		/// Construct data records for passing up to SQL.
		/// </summary>
		internal IEnumerable<SqlDataRecord> CreateDataRecords()
		{
			// An empty collection gives an empty list. The records are built eagerly, so later
			// changes to the collection do not affect a list already returned.
			List<SqlDataRecord> records = new List<SqlDataRecord>();

			foreach (ProcInstStateItem stateItem in this)
			{
				#region Create and add the record
				// Fixes the shape of each record: int ID, smallint item type, int definition ID,
				// and varbinary state where -1 marks the maximum length.
				SqlMetaData[] md = new SqlMetaData[] 
					{
						new SqlMetaData("ID", SqlDbType.Int),
						new SqlMetaData("ItemType", SqlDbType.SmallInt),
						new SqlMetaData("DefinitionID", SqlDbType.Int),
						new SqlMetaData("State", SqlDbType.VarBinary, -1)
					};

				SqlDataRecord record = new SqlDataRecord(md);
				record.SetInt32(0, stateItem.ID);
				// The item type is narrowed to short to fit the SmallInt column.
				record.SetInt16(1, (short)stateItem.ItemStateType);
				record.SetInt32(2, stateItem.DefinitionID);
				// The whole serialized state goes into column 3, starting at offset 0 of both the
				// field and the buffer.
				byte[] bytes = stateItem.State.GetBytes();
				record.SetBytes(3, 0, bytes, 0, bytes.Length);

				records.Add(record);
				#endregion
			}
			return records;
		}

#endregion

#region "Public Properties"

		internal int Count
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return m_Items.Count; }
		}//eop

#endregion

        #region IEnumerable Members

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        internal virtual IEnumerator EnumerableGetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return EnumerableGetEnumerator();
        }
        #endregion

		internal bool ContainsObject(ProcInstStateItem stateItem)
		{
			// Uses ProcInstStateItem.Equals, so a match needs the same ID, item type and
			// definition ID. The state contents are not compared.
			return m_Items.Contains(stateItem);
		}//eof

		internal void Add(ProcInstStateItem stateItem)
		{
            if (stateItem == null)
                throw new ArgumentNullException("stateItem is null. Can't add null object to ProcInstStateCollection");

			// Duplicates are accepted; only null is rejected.
			m_Items.Add(stateItem);
		}//eop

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
