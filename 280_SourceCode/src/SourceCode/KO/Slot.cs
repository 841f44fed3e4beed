/*
 * Represents one slot of an activity instance: its assigned user, status, final action and its
 * destination data and XML fields. Both field collections load lazily and together on first access
 * to either property, or they are filled directly by CopyActInstDestFields or RestoreSlotFields.
 * IsModified combines the slot's own flag with the collections' flags, and SetSaved clears all of
 * them. Save and Load use the same field order in an ArchiveX. Disposal releases the collections
 * and the user and disconnects the object from remoting.
 */
using System;
using System.Runtime.Remoting;
using System.Text;
using SourceCode.Data;
using System.Data;
using System.Runtime.ExceptionServices;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	public class Slot : System.MarshalByRefObject, IDisposable
	{

		/// <summary>
		/// m_Modified covers only changes at the slot level. Field changes are tracked by the
		/// collections and joined in IsModified.
		/// </summary>
		internal bool m_Modified;
		/// <summary>
		/// Set once the slot has been saved or loaded from an archive; nothing here clears it.
		/// </summary>
		internal bool m_Serialized;

		internal int m_ID;
		public int ID
		{
			get
			{
				return m_ID;
			}
		}

		/// <summary>
		/// Both the constructor and Load set this from the slot ID. The getters use it as the key
		/// when loading the slot's fields.
		/// </summary>
		internal int m_FieldID;

		internal ActivityInstance m_ActInst;
		/// <summary>
		/// The activity instance for this slot
		/// </summary>
		/// <remarks></remarks>
		/// <returns><see cref="SourceCode.KO.ActivityInstance">ActivityInstance</see></returns>
		public ActivityInstance ActivityInstance
		{
			get
			{
				return m_ActInst;
			}
		}

		internal bool m_FieldsLoaded;
		internal DataFields m_DataFields;
		/// <summary>
		/// Data Fields for an slot
		/// </summary>
		/// <remarks></remarks>
		/// <returns><see cref="SourceCode.KO.DataFields">DataFields</see></returns>
		public DataFields DataFields
		{
			get
			{
				// One flag covers both collections, so the first access to either DataFields or
				// XmlFields loads both, and later accesses reuse them. The load fills them from
				// K2Sql as slot destination fields for m_FieldID, then applies the activity's
				// destination field definitions.
				if (!(m_FieldsLoaded))
				{
					K2Sql.LoadFields(m_ActInst.ProcessInstance, (int)FieldTypeEnum.SlotDest, m_FieldID, m_DataFields, m_XmlFields);
					m_DataFields.CopyFromDef(m_ActInst.m_ProcInst, m_ActInst.m_Activity.m_DestDataFieldDefs);
					m_XmlFields.CopyFromDef(m_ActInst.m_ProcInst, m_ActInst.m_Activity.m_DestXmlFieldDefs);
					m_FieldsLoaded = true;
				}
				return m_DataFields;
			}
		}

		internal XmlFields m_XmlFields;
		/// <summary>
		/// XmlFields for an slot
		/// </summary>
		/// <remarks></remarks>
		/// <returns><see cref="SourceCode.KO.XmlFields">XmlFields</see></returns>
		public XmlFields XmlFields
		{
			get
			{
				// Runs the same load as DataFields; whichever getter runs first performs it for
				// both collections.
				if (!(m_FieldsLoaded))
				{
					K2Sql.LoadFields(m_ActInst.ProcessInstance, (int)FieldTypeEnum.SlotDest, m_FieldID, m_DataFields, m_XmlFields);
					m_DataFields.CopyFromDef(m_ActInst.m_ProcInst, m_ActInst.m_Activity.m_DestDataFieldDefs);
					m_XmlFields.CopyFromDef(m_ActInst.m_ProcInst, m_ActInst.m_Activity.m_DestXmlFieldDefs);
					m_FieldsLoaded = true;
				}
				return m_XmlFields;
			}
		}

		internal bool m_Redirected;
		internal User m_User;
		internal System.DateTime m_AssignedDate;
		internal System.DateTime m_CreateDate;
		internal System.DateTime m_CompleteDate;
		internal string m_FinalAction;
		internal ActInstSlotStatus m_Status;
		internal SucceedingRuleResult m_SucceedingRuleResult;

		public User User
		{
			get
			{
				return m_User;
			}
		}

		public ActInstSlotStatus Status
		{
			get
			{
				return m_Status;
			}
		}

		/// <summary>
		/// The slot starts Available, unloaded and unmodified, with m_FieldID equal to SlotID. A
		/// null or empty SlotUser leaves User null.
		/// </summary>
		public Slot(ActivityInstance ActInst, int SlotID, string SlotUser, DateTime AssignedDate, DateTime StartDate)
		{
			m_Modified = false;
			m_Serialized = false;
			m_ID = SlotID;
			m_FieldID = SlotID;
			m_ActInst = ActInst;
			m_FieldsLoaded = false;
			m_DataFields = new DataFields();
			m_XmlFields = new XmlFields();
			m_Redirected = false;
			m_User = null;
			m_AssignedDate = AssignedDate;
			m_CreateDate = StartDate;
			// m_CompleteDate starts at the local time of construction.
			m_CompleteDate = System.DateTime.Now;
			m_Status = ActInstSlotStatus.Available;
			m_SucceedingRuleResult = SucceedingRuleResult.Empty;
			if (!string.IsNullOrEmpty(SlotUser))
			{
				m_User = new User(SlotUser);
			}
		}

		public override object InitializeLifetimeService()
		{
			// Returning null gives an infinite remoting lease unless K2Server.m_MakeUseOfLeases is
			// set.
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		#region IDisposable Support

		/// <summary>
		/// Disposes the collections and the user and sets them to null. After disposal, any member
		/// that touches m_DataFields or m_XmlFields, such as IsModified, SetSaved or the field
		/// getters, must not be called.
		/// </summary>
		void DestroyObject()
		{
			//
			// Dereference objects held by this object
			//
			if (m_ActInst != null)
			{
				m_ActInst = null;
			}
			if (m_DataFields != null)
			{
				m_DataFields.Dispose();
				m_DataFields = null;
			}
			if (m_XmlFields != null)
			{
				m_XmlFields.Dispose();
				m_XmlFields = null;
			}
			if (m_User != null)
			{
				m_User.Dispose();
				m_User = null;
			}
			RemotingServices.Disconnect(this);
		}

		/// <summary>Releases unmanaged and - optionally - managed resources.</summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyObject();
				System.GC.SuppressFinalize(this);
			}
			else
			{
				DestroyObject();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// True when the slot itself or either field collection has changes.
		/// </summary>
		internal bool IsModified()
		{
			return m_DataFields.IsModified() || m_XmlFields.IsModified() || m_Modified;
		}

		internal void SetModified()
		{
			m_Modified = true;
		}
		/// <summary>
		/// Clears every modification flag, including those in both collections, and marks the slot
		/// as serialized.
		/// </summary>
		internal void SetSaved()
		{
			m_Modified = false;
			m_Serialized = true;
			m_DataFields.SetSaved();
			m_XmlFields.SetSaved();
		}

		/// <summary>
		/// Writes the ID, the field ID, the user's FQN and the final action, then the status when
		/// the archive version is 11 or later. Load must read in exactly this order. A missing user
		/// or final action is written as an empty string, so every record starts with the same four
		/// values.
		/// </summary>
		internal void Save(ArchiveX ar)
		{
			ar.AddInt32(m_ID);
			ar.AddInt32(m_FieldID);
			// Users come and go, fixed length records are harder to get wrong than dependencies
			if (m_User != null)
			{
				ar.AddString(m_User.FQN);
			}
			else
			{
			        ar.AddString(string.Empty);
			}
			if (! string.IsNullOrEmpty(m_FinalAction))
			{
				ar.AddString(m_FinalAction);
			}
			else
			{
			        ar.AddString(string.Empty);
			}
			// Version 11 addtion
			// Save Additional status
			if (ar.Version >= 11)
			{
				ar.AddInt32((int)m_Status);
			}
		}
		/// <summary>
		/// Reads the values in Save's order. An empty user string becomes a null User, but a final
		/// action saved as null comes back as an empty string. For archives below version 11 the
		/// status is not read and keeps its current value. The field collections are not loaded
		/// here.
		/// </summary>
		internal void Load(ArchiveX ar)
		{
			m_ID = ar.GetInt32();
			m_FieldID = ar.GetInt32();
			string slotUser = ar.GetString();
			m_User = string.IsNullOrEmpty(slotUser) ? null : new User(slotUser);
			m_FinalAction = ar.GetString();
			// Version 11 addtion
			// Load Additional status
			if (ar.Version >= 11)
			{
				m_Status = (ActInstSlotStatus)ar.GetInt32();
			}
			m_Serialized = true;
			m_Modified = false;
		}

		/// <summary>
		/// Fills the fields from the activity's destination definitions, then copies in each value
		/// that actinstdest holds, by name, when that field and its value are non-null. For
		/// example, if the slot has fields A and B and the destination has A=5 but no B, A becomes
		/// 5 and B keeps its definition value. Marking the fields loaded keeps the getters from
		/// reloading from K2Sql over the copied values.
		/// </summary>
		internal void CopyActInstDestFields(ActivityInstanceDestination actinstdest)
		{
			// Load required fields
			m_DataFields.CopyFromDef(m_ActInst.ProcessInstance, m_ActInst.m_Activity.m_DestDataFieldDefs);
			m_XmlFields.CopyFromDef(m_ActInst.ProcessInstance, m_ActInst.m_Activity.m_DestXmlFieldDefs);
			var argthis = m_DataFields;
			if (argthis.Count > 0)
			{
				var loopTo = m_DataFields.Count - 1;
				for (int index = 0; index <= loopTo; index++)
				{
					DataField ffld = null;
					if (actinstdest.DataFields.Contains(m_DataFields[index].Name))
					{
						ffld = actinstdest.m_DataFields[m_DataFields[index].Name];
					}
					if (ffld != null && ffld.Value != null)
					{
						m_DataFields[index].Value = ffld.Value;
					}
				}
			}
			var argthis1 = m_XmlFields;
			if (argthis1.Count > 0)
			{
				var loopTo1 = m_XmlFields.Count - 1;
				for (int index = 0; index <= loopTo1; index++)
				{
					XmlField ffld = null;
					if (actinstdest.XmlFields.Contains(m_XmlFields[index].Name))
					{
						ffld = actinstdest.m_XmlFields[m_XmlFields[index].Name];
					}
					if (ffld != null && ffld.Value != null)
					{
						m_XmlFields[index].Value = ffld.Value;
					}
				}
			}
			m_FieldsLoaded = true;
		}

		/// <summary>
		/// Resets the fields to their definition values and marks them loaded. After this, the
		/// getters no longer load stored values from K2Sql.
		/// </summary>
		internal void RestoreSlotFields()
		{
			// Load required fields
			m_DataFields.CopyFromDef(m_ActInst.ProcessInstance, m_ActInst.m_Activity.m_DestDataFieldDefs);
			m_XmlFields.CopyFromDef(m_ActInst.ProcessInstance, m_ActInst.m_Activity.m_DestXmlFieldDefs);
			m_FieldsLoaded = true;

		}

	}
}
