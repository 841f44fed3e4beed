/*
 * Defines the context and helper objects that event, escalation, succeeding-rule, exception and
 * IPC code works with, plus small internal records and an in-process connection. The
 * MarshalByRefObject types share one pattern. InitializeLifetimeService returns a lease only when
 * K2Server.m_MakeUseOfLeases is set, and otherwise returns null so the proxy never expires.
 * Dispose drops held references and calls RemotingServices.Disconnect. Most contexts read through
 * to a process or event instance. IPCEventContext instead fills an IPC record with destination
 * settings, a folio and IPCField bindings, and IPCField writes and reads itself through an
 * ArchiveX. InternalCommunication passes requests and replies through a single ClientConnection
 * under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
namespace SourceCode.KO
{
	/// <summary>
	/// Read-only view of one event action, filled through its internal fields; Name and MetaData
	/// turn a null field into an empty string, so callers never get null from them.
	/// </summary>
	public class EventAction : MarshalByRefObject, IDisposable
	{
		internal Guid m_Code;

		internal string m_Name;

		internal string m_MetaData;

		internal bool m_Batchable;

		public string Name
		{
			get
			{
				return m_Name ?? string.Empty;
			}
		}

		public string MetaData
		{
			get
			{
				return m_MetaData ?? string.Empty;
			}
		}

		public bool Batchable
		{
			get
			{
				return m_Batchable;
			}
		}

		/// <summary>
		/// A null return gives the remoting object an unlimited lifetime, so a lease is returned
		/// only when the server-wide switch asks for one.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		internal EventAction()
		{
		}

		private void InternalDispose()
		{
			InternalDisposeUnManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeUnManaged()
		{
			RemotingServices.Disconnect(this);
		}

		/// <summary>
		/// Both branches disconnect the object from remoting; only the disposing branch also
		/// suppresses finalization.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeUnManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Escalation that exposes the Event it belongs to; the field is filled internally, and the
	/// public constructor leaves it null.
	/// </summary>
	public class EventEscalation : EscalationBase
	{
		internal Event m_Event;

		public Event Event
		{
			get
			{
				return m_Event;
			}
		}

		public EventEscalation()
		{
			m_Event = null;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_Event != null)
			{
				m_Event = null;
			}
		}

		/// <summary>
		/// The return inside the try still runs the finally, so base.Dispose runs once on either
		/// branch, even if clearing the local reference throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					InternalDispose();
					return;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			try
			{
				InternalDisposeManaged();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
	/// <summary>
	/// Actions keyed by their Name property; once Dispose has run, m_Items is null, so Count,
	/// GetEnumerator, Contains, Add and Remove must not be called afterwards.
	/// </summary>
	public class EventActions : MarshalByRefObject, IEnumerable, IDisposable
	{
		private Dictionary<string, EventAction> m_Items;

		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}

		internal EventActions()
		{
			m_Items = new Dictionary<string, EventAction>();
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_Items != null)
			{
				m_Items.Clear();
				IDisposable disposable = m_Items as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				m_Items = null;
			}
			RemotingServices.Disconnect(this);
		}

		/// <summary>
		/// Enumerates the EventAction values, not the name keys; the order follows the dictionary
		/// and is not guaranteed.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return m_Items.Values.GetEnumerator();
		}

		/// <summary>
		/// Matching is exact and case-sensitive, as the dictionary uses the default string
		/// comparer; a null name throws ArgumentNullException.
		/// </summary>
		public bool Contains(string actionName)
		{
			return m_Items.ContainsKey(actionName);
		}

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException when an action with the same Name is already
		/// present, and the first one stays in place.
		/// </summary>
		internal void Add(EventAction action)
		{
			m_Items.Add(action.Name, action);
		}

		/// <summary>
		/// A name that is not present is ignored rather than reported.
		/// </summary>
		internal void Remove(string actionName)
		{
			if (m_Items.ContainsKey(actionName))
			{
				m_Items.Remove(actionName);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Context for an escalation action on an event; Destinations is loaded on first read and kept
	/// until it is replaced.
	/// </summary>
	public class EventEscalationActionContext : EscalationActionContextBase
	{
		internal EventInstance m_EventInst;

		internal Destinations m_Destinations;

		public EventInstance EventInstance
		{
			get
			{
				return m_EventInst;
			}
		}

		public Destinations Destinations
		{
			get
			{
				// Loaded lazily from K2Sql using the process instance ID, the event's activity ID,
				// the activity instance ID and the destination ID; assigning null through the
				// setter makes the next read query again.
				if (m_Destinations == null)
				{
					Event @event = m_EventInst.m_Event;
					ActivityInstanceDestination actInstDest = m_EventInst.m_ActInstDest;
					m_Destinations = K2Sql.GetActInstActioners(m_ProcInst.m_ID, @event.m_Activity.m_ID, actInstDest.m_ActInst.m_ID, actInstDest.m_ID);
				}
				return m_Destinations;
			}
			set
			{
				m_Destinations = value;
			}
		}

		/// <summary>
		/// m_Destinations starts null so that the first read of Destinations performs the lookup.
		/// </summary>
		internal EventEscalationActionContext(EventEscalationInstance escinst)
			: base(escinst)
		{
			m_EventInst = escinst.m_EventInst;
			m_Destinations = null;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}
			if (m_Destinations != null)
			{
				m_Destinations = null;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					InternalDispose();
					return;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			try
			{
				InternalDisposeManaged();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
/// <summary>
/// Plain record of one escalation run: process instance ID, event instance ID, escalation ID and
/// execution time.
/// </summary>
internal class EventEscalationLogEntry
{
	public int m_ProcInstID;

	public int m_EventInstID;

	public int m_EscID;

	public DateTime m_ExecDate;

	public EventEscalationLogEntry(int pid, int eid, int escid, DateTime execdate)
	{
		m_ProcInstID = pid;
		m_EventInstID = eid;
		m_EscID = escid;
		m_ExecDate = execdate;
	}
}
/// <summary>
/// DefaultMember("Item") marks the inherited indexer as the default member for late-bound and
/// reflection callers.
/// </summary>
[DefaultMember("Item")]
internal class EventEscalationLog : List<EventEscalationLogEntry>
{
}
namespace SourceCode.KO
{
	/// <summary>
	/// When the destination user has a zone, this rule context computes escalation timing in that
	/// user's zone; otherwise it defers to the base rules.
	/// </summary>
	public class EventEscalationRuleContext : EscalationRuleContextBase
	{
		internal EventInstance m_EventInst;

		internal string m_DestFQN;

		public EventInstance EventInstance
		{
			get
			{
				return m_EventInst;
			}
		}

		/// <summary>
		/// m_ZoneName takes the lookup result even when it is empty. Hours, minutes and seconds
		/// fold into m_RepeatSecs, while days stay in m_RepeatDays: 1h 30m 15s gives
		/// (1*60+30)*60+15 = 5415 seconds. The execution date comes from UserCalculateEvent,
		/// starting at startDate.
		/// </summary>
		public override void SetEscalationRule(DateTime startDate, int days, int hours, int minutes, int seconds, int repeats)
		{
			if (!string.IsNullOrEmpty(m_DestFQN))
			{
				string text = K2Server.m_AVZones.UserGetZone(m_DestFQN);
				m_EscInst.m_ZoneName = text;
				if (!string.IsNullOrEmpty(text))
				{
					m_EscInst.m_Repeats = repeats;
					m_EscInst.m_RepeatDays = days;
					m_EscInst.m_RepeatSecs = (hours * 60 + minutes) * 60 + seconds;
					DateTime dateTime2 = (m_EscInst.m_ExecDate = K2Server.m_AVZones.UserCalculateEvent(m_DestFQN, startDate, new TimeSpan(days, hours, minutes, seconds)));
				}
				else
				{
					base.SetEscalationRule(startDate, days, hours, minutes, seconds, repeats);
				}
			}
			else
			{
				base.SetEscalationRule(startDate, days, hours, minutes, seconds, repeats);
			}
		}

		/// <summary>
		/// Same as the overload with a start date, except that the calculation starts from
		/// DateTime.Now (local time).
		/// </summary>
		public override void SetEscalationRule(int days, int hours, int minutes, int seconds, int repeats)
		{
			if (!string.IsNullOrEmpty(m_DestFQN))
			{
				string text = K2Server.m_AVZones.UserGetZone(m_DestFQN);
				m_EscInst.m_ZoneName = text;
				if (!string.IsNullOrEmpty(text))
				{
					m_EscInst.m_Repeats = repeats;
					m_EscInst.m_RepeatDays = days;
					m_EscInst.m_RepeatSecs = (hours * 60 + minutes) * 60 + seconds;
					DateTime now = DateTime.Now;
					DateTime dateTime2 = (m_EscInst.m_ExecDate = K2Server.m_AVZones.UserCalculateEvent(m_DestFQN, now, new TimeSpan(days, hours, minutes, seconds)));
				}
				else
				{
					base.SetEscalationRule(days, hours, minutes, seconds, repeats);
				}
			}
			else
			{
				base.SetEscalationRule(days, hours, minutes, seconds, repeats);
			}
		}

		/// <summary>
		/// Takes work hours from the activity and the destination FQN only when the destination has
		/// a User; without a User, m_DestFQN stays null and both SetEscalationRule overloads fall
		/// back to the base.
		/// </summary>
		internal EventEscalationRuleContext(EventEscalationInstance escalationInstance)
			: base(escalationInstance)
		{
			m_EventInst = escalationInstance.m_EventInst;
			// flag becomes true only on a normal exit, the early return included. If anything in
			// the try throws, such as a null link in the chain, the finally releases the base
			// before the exception leaves the constructor.
			bool flag = false;
			try
			{
				m_WorkHours = m_EventInst.m_ActInstDest.m_ActInst.m_Activity.m_WorkHours;
				if (m_EventInst.ActivityInstanceDestination.User == null)
				{
					flag = true;
					return;
				}
				m_DestFQN = m_EventInst.ActivityInstanceDestination.User.FQN;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					InternalDispose();
					return;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			try
			{
				InternalDisposeManaged();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
/// <summary>
/// Plain record of destination, event instance and field IDs together with a credential-check flag.
/// </summary>
internal class ServerItem
{
	public int m_ActInstDestID;

	public int m_EventInstID;

	public int m_ProcInstFieldID;

	public int m_ActInstFieldID;

	public int m_ActInstDestFieldID;

	public bool m_VerifyCredentials;

	public ServerItem(int aid, int eid, int pfid, int afid, int adfid, bool verify)
	{
		m_ActInstDestID = aid;
		m_EventInstID = eid;
		m_ProcInstFieldID = pfid;
		m_ActInstFieldID = afid;
		m_ActInstDestFieldID = adfid;
		m_VerifyCredentials = verify;
	}
}
/// <summary>
/// Holds pending ServerItems and EventInstances queued for removal in two separate ArrayLists;
/// SetSaved empties both at once.
/// </summary>
internal class ServerList : IEnumerable
{
	internal ArrayList m_RemoveEventInsts;

	internal ArrayList m_Items;

	public ServerList()
	{
		m_Items = new ArrayList();
		m_RemoveEventInsts = new ArrayList();
	}

	public virtual IEnumerator GetEnumerator()
	{
		return m_Items.GetEnumerator();
	}

	/// <summary>
	/// The cast throws InvalidCastException if m_Items, which is internal, holds anything other
	/// than a ServerItem.
	/// </summary>
	public ServerItem this[int Index]
	{
		get
		{
			return (ServerItem)m_Items[Index];
		}
	}

	public int Count
	{
		get
		{
			return m_Items.Count;
		}
	}

	public void Add(ServerItem item)
	{
		m_Items.Add(item);
	}

	public void RemoveEventInst(SourceCode.KO.EventInstance ei)
	{
		m_RemoveEventInsts.Add(ei);
	}

	public void SetSaved()
	{
		m_Items.Clear();
		m_RemoveEventInsts.Clear();
	}
}
namespace SourceCode.KO
{
	/// <summary>
	/// Context for a succeeding rule; SucceedingRule starts as true, and rule code can set it to
	/// false.
	/// </summary>
	public class EventSucceedingRuleContext : MarshalByRefObject, IDisposable
	{
		internal ProcessInstance m_ProcInst;

		internal EventInstance m_EventInst;

		internal bool m_SucRule;

		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}

		public EventInstance EventInstance
		{
			get
			{
				return m_EventInst;
			}
		}

		public bool SucceedingRule
		{
			get
			{
				return m_SucRule;
			}
			set
			{
				m_SucRule = value;
			}
		}

		/// <summary>
		/// Reads through m_ProcInst, so it throws once Dispose has cleared that field.
		/// </summary>
		public StringTable StringTable
		{
			get
			{
				return m_ProcInst.m_Process.m_StringTable;
			}
		}

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		internal EventSucceedingRuleContext(ProcessInstance ProcInst, EventInstance EventInst)
		{
			m_ProcInst = ProcInst;
			m_EventInst = EventInst;
			m_SucRule = true;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}
			RemotingServices.Disconnect(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Context passed to exception handling. Both log flags start true, so a handler has to clear
	/// them to keep the exception out of the error log or the server log.
	/// </summary>
	public class ExceptionContext : MarshalByRefObject, IDisposable
	{
		internal ProcessInstance m_ProcInst;

		internal ContextType m_ContextType;

		internal object m_ContextObject;

		internal object m_ExceptionObject;

		internal bool m_AddToErrorLog;

		internal bool m_AddToServerLog;

		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}

		public object ContextObject
		{
			get
			{
				return m_ContextObject;
			}
		}

		public ContextType ContextType
		{
			get
			{
				return m_ContextType;
			}
		}

		public object ExceptionObject
		{
			get
			{
				return m_ExceptionObject;
			}
		}

		public bool AddToErrorLog
		{
			get
			{
				return m_AddToErrorLog;
			}
			set
			{
				m_AddToErrorLog = value;
			}
		}

		public bool AddToServerLog
		{
			get
			{
				return m_AddToServerLog;
			}
			set
			{
				m_AddToServerLog = value;
			}
		}

		public StringTable StringTable
		{
			get
			{
				return m_ProcInst.m_Process.m_StringTable;
			}
		}

		/// <summary>
		/// Looks the activity up by name in the process definition. An unknown name is reported
		/// through the logger's ThrowLogMessage with the name as its only parameter.
		/// </summary>
		public void GotoActivity(string name)
		{
			Activity activity = m_ProcInst.m_Process.m_Activities.Find(name);
			if (activity == null)
			{
				string[] paramList = new string[1] { name };
				K2Server.GetLogger().ThrowLogMessage("ExceptionContext.GotoActivity", 25224L, paramList);
			}
			// Pushes two state items in this order: GotoActivity, which carries the activity and
			// its ID, and then ExpireAll, which carries neither.
			m_ProcInst.PushState(new K2StateItem(State.GotoActivity, activity, activity.m_ID));
			m_ProcInst.PushState(new K2StateItem(State.ExpireAll, null, 0));
		}

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		internal ExceptionContext(ProcessInstance ProcInst, ContextType CtxtType, object CtxtObj, object Excep)
		{
			m_ProcInst = ProcInst;
			m_ContextType = CtxtType;
			m_ContextObject = CtxtObj;
			m_ExceptionObject = Excep;
			m_AddToErrorLog = true;
			m_AddToServerLog = true;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_ContextObject != null)
			{
				m_ContextObject = null;
			}
			if (m_ExceptionObject != null)
			{
				m_ExceptionObject = null;
			}
			RemotingServices.Disconnect(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Remotable wrapper over a dictionary enumerator; Current yields each entry's Value, not its
	/// key or a DictionaryEntry.
	/// </summary>
	public class FieldEnumerator : MarshalByRefObject, IEnumerator, IDisposable
	{
		internal IDictionaryEnumerator m_Enum;

		public virtual object Current
		{
			get
			{
				return m_Enum.Value;
			}
		}

		public virtual bool MoveNext()
		{
			return m_Enum.MoveNext();
		}

		public virtual void Reset()
		{
			m_Enum.Reset();
		}

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		/// <summary>
		/// Takes the enumerator as given, so the wrapper is valid only as long as the underlying
		/// dictionary is not changed.
		/// </summary>
		internal FieldEnumerator(IDictionaryEnumerator enu)
		{
			m_Enum = enu;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_Enum != null)
			{
				m_Enum = null;
			}
			RemotingServices.Disconnect(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	internal partial class InternalCommunication : IK2Connection, IInternalConnection, IDisposable
	{
		/// <summary>
		/// Its m_Connection points back to this object, which is how the server's reply comes back
		/// into Send.
		/// </summary>
		internal ClientConnection m_ClientConnection;

		internal SessionData m_SessionData;

		internal sbyte m_Version;

		/// <summary>
		/// Serializes top-level sends, so only one request at a time runs through the shared
		/// ClientConnection buffers.
		/// </summary>
		internal object m_Sync;

		/// <summary>
		/// True while the packet is being processed; a Send arriving then is treated as the reply
		/// and only stores its buffer and target.
		/// </summary>
		internal bool m_Sending;
		/// <summary>
		/// Both directions of the in-process connection pass here. A request (CallFunction) is
		/// handed to the server's packet handling on this thread; the server's reply, sent back
		/// through the same connection while that runs, is kept in the receive buffer for
		/// CallFunction to read. An error reply is raised as an exception with its text.
		/// </summary>
		public virtual void Send(byte[] SendBuffer, byte Target, int StartPosition, int Length)
		{
			// Copies just the requested slice so that later changes by the caller cannot reach the
			// connection: StartPosition 4 with Length 10 copies bytes 4 to 13. A null SendBuffer
			// gives a null buffer.
			byte[] buffer = null;
			if (SendBuffer != null)
			{
				buffer = new byte[Length];
				Array.Copy(SendBuffer, StartPosition, buffer, 0, Length);
			}
			if (m_Sending)
			{
				m_ClientConnection.m_RecvBuf = buffer;
				m_ClientConnection.m_Target = Target;
				return;
			}
			lock (m_Sync)
			{
				m_Sending = true;
				try
				{
					m_ClientConnection.m_RecvBuf = buffer;
					m_ClientConnection.m_Target = Target;
					EvlaRix.AnalyzePacket(m_ClientConnection);
				}
				finally
				{
					m_Sending = false;
				}
				// A request the server does not answer leaves its own buffer behind: no reply.
				if (ReferenceEquals(m_ClientConnection.m_RecvBuf, buffer))
					m_ClientConnection.m_RecvBuf = null;
				else if (m_ClientConnection.m_Target == (byte)SocketSendType.Error)
				{
					byte[] error = m_ClientConnection.m_RecvBuf;
					m_ClientConnection.m_RecvBuf = null;
					// The error payload is decoded as UTF-16 through Encoding.Unicode, so error
					// text has to be sent in that encoding; a null payload gives an empty message.
					throw new Exception(error == null ? string.Empty : System.Text.Encoding.Unicode.GetString(error));
				}
			}
		}

		/// <summary>
		/// A null buffer is passed on with length 0, so the four-argument overload skips the copy
		/// and sends null.
		/// </summary>
		public virtual void Send(byte[] SendBuffer, byte Target)
		{
			int length;
			if (SendBuffer == null)
			{
				length = 0;
			}
			else
			{
				byte[] array = SendBuffer;
				length = array.Length;
			}
			Send(SendBuffer, Target, 0, length);
		}

		public virtual SessionData Data
		{
			get
			{
				return m_SessionData;
			}
		}

		/// <summary>
		/// Every property name returns null.
		/// </summary>
		public virtual object GetConnectionProperty(string propertyName)
		{
			return null;
		}

		/// <summary>
		/// Sends the request with target 2. After Send returns, m_RecvBuf holds either the reply or
		/// null when there was none, so a null return means no reply. Error replies never get here
		/// because Send throws.
		/// </summary>
		public virtual ArchiveX CallFunction(ArchiveX ar)
		{
			Send(ar.GetBytes(), 2);
			// Reading the field once into a local means a connection already cleared by Dispose
			// yields null rather than an exception.
			ClientConnection clientConnection = m_ClientConnection;
			if (clientConnection != null && clientConnection.m_RecvBuf != null)
			{
				return new ArchiveX(clientConnection.m_RecvBuf);
			}
			return null;
		}

		public virtual sbyte Version
		{
			get
			{
				return m_Version;
			}
		}

		/// <summary>
		/// The connection starts out authenticated as the admin user FQN and links back to this
		/// object, so requests skip any authentication exchange.
		/// </summary>
		internal InternalCommunication()
		{
			ClientConnection clientConnection = (m_ClientConnection = new ClientConnection());
			m_ClientConnection.m_Connection = this;
			m_ClientConnection.m_AuthState = AuthState.Authenticated;
			m_ClientConnection.m_Version = 19;
			m_ClientConnection.m_User = new User(K2Server.GetAdminUserFQN().FQN);
			m_SessionData = new SessionData();
			m_Sync = new object();
		}

		private void InternalDispose()
		{
			m_ClientConnection = null;
			m_SessionData = null;
			m_Sync = null;
		}

		/// <summary>
		/// The disposing path disposes the ClientConnection before nulling the fields; the
		/// non-disposing path only nulls them.
		/// </summary>
		private void InternalDisposeManaged()
		{
			ClientConnection clientConnection = m_ClientConnection;
			if (clientConnection != null)
			{
				((IDisposable)clientConnection).Dispose();
			}
			InternalDispose();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns a full copy of the array, or null for null input.
		/// </summary>
		internal byte[] GetBuffer(byte[] SendBuffer)
		{
			byte[] result = null;
			if (SendBuffer != null)
			{
				int num = SendBuffer.Length;
				result = new byte[num];
				Array.Copy(SendBuffer, result, num);
			}
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDisposeManaged();
				return;
			}
			InternalDispose();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Collects the settings for a call to another process: server, port, connection string,
	/// process name, the synchronous flag, a folio and field bindings. All of them are stored in
	/// one IPC record that is created in the constructor.
	/// </summary>
	public class IPCEventContext : MarshalByRefObject, IDisposable
	{
		internal EventInstance m_EventInst;

		internal ProcessInstance m_ProcInst;

		internal ActivityInstanceDestination m_ActInstDest;

		internal IPC m_IPC;

		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}

		public ActivityInstanceDestination ActivityInstanceDestination
		{
			get
			{
				return m_ActInstDest;
			}
		}

		public Event Event
		{
			get
			{
				return m_EventInst.m_Event;
			}
		}

		public EventInstance EventInstance
		{
			get
			{
				return m_EventInst;
			}
		}

		public StringTable StringTable
		{
			get
			{
				return m_ProcInst.m_Process.m_StringTable;
			}
		}

		public IPCTerminateOption TerminateOption
		{
			get
			{
				return m_IPC.TerminateOption;
			}
			set
			{
				m_IPC.TerminateOption = value;
			}
		}

		public string Server
		{
			get
			{
				return m_IPC.m_DstServer;
			}
			set
			{
				m_IPC.m_DstServer = value;
			}
		}

		public int Port
		{
			get
			{
				return m_IPC.m_DstPort;
			}
			set
			{
				m_IPC.m_DstPort = value;
			}
		}

		public string ConnectionString
		{
			get
			{
				return m_IPC.m_DstConStr;
			}
			// Every assignment first resets m_DstUser to the server user FQN. It is switched to
			// the process originator's FQN only when the parsed Originator parameter equals
			// "True", compared without case. A null value keeps the server user.
			set
			{
				m_IPC.m_DstConStr = value;
				m_IPC.m_DstUser = K2IPC.m_ServerUserFQN;
				if (value != null)
				{
					ConnectionSetup connectionSetup = new ConnectionSetup();
					connectionSetup.ConnectionString = value;
					if (string.Compare(connectionSetup.ConnectionParameters[ConnectionSetup.ParamKeys.Originator], "True", ignoreCase: true) == 0)
					{
						m_IPC.m_DstUser = m_ProcInst.m_Originator.FQN;
					}
				}
			}
		}

		public string Process
		{
			get
			{
				return m_IPC.m_DstProcess;
			}
			set
			{
				m_IPC.m_DstProcess = value;
			}
		}

		public bool Synchronous
		{
			get
			{
				return m_IPC.m_DstSync;
			}
			set
			{
				m_IPC.m_DstSync = value;
			}
		}

		/// <summary>
		/// Sets the destination folio from a data field, as a string, or from an XML field's value;
		/// any other bind type leaves the folio unchanged.
		/// </summary>
		public void BindFolio(IPCBindType BindType, string Source)
		{
			switch (BindType)
			{
			case IPCBindType.ProcData:
			{
				DataField dataField4 = m_ProcInst.DataFields[Source];
				m_IPC.m_DstFolio = dataField4.GetValueAsString();
				break;
			}
			case IPCBindType.ProcXml:
				m_IPC.m_DstFolio = m_ProcInst.XmlFields[Source].Value;
				break;
			case IPCBindType.ActData:
			{
				DataField dataField3 = m_ActInstDest.DataFields[Source];
				m_IPC.m_DstFolio = dataField3.GetValueAsString();
				break;
			}
			case IPCBindType.ActXml:
				m_IPC.m_DstFolio = m_ActInstDest.XmlFields[Source].Value;
				break;
			}
		}

		/// <summary>
		/// Sets the folio directly; a null value is stored as given.
		/// </summary>
		public void BindFolio(string FolioValue)
		{
			m_IPC.m_DstFolio = FolioValue;
		}

		/// <summary>
		/// Out and InOut bindings capture the source value and type at the moment of binding, so
		/// later changes are not sent. In bindings carry only the names. InOut adds one entry to
		/// each list, and XML bindings keep the default TypeString.
		/// </summary>
		public void BindField(IPCBindType BindType, string Source, string Dest, IPCBindDirection BindDir)
		{
			if (BindDir == IPCBindDirection.Out || BindDir == IPCBindDirection.InOut)
			{
				IPCField iPCField = new IPCField();

				iPCField.m_Src = Source;
				iPCField.m_Dst = Dest;
				iPCField.m_BindType = BindType;
				switch (BindType)
				{
				case IPCBindType.ProcData:
				{
					DataField dataField4 = m_ProcInst.DataFields[Source];
					iPCField.m_Type = dataField4.m_Type;
					iPCField.m_Value = dataField4.Value;
					break;
				}
				case IPCBindType.ProcXml:
					iPCField.m_Value = m_ProcInst.XmlFields[Source].Value;
					break;
				case IPCBindType.ActData:
				{
					DataField dataField3 = m_ActInstDest.DataFields[Source];
					iPCField.m_Type = dataField3.m_Type;
					iPCField.m_Value = dataField3.Value;
					break;
				}
				case IPCBindType.ActXml:
					iPCField.m_Value = m_ActInstDest.XmlFields[Source].Value;
					break;
				}
				m_IPC.m_OutFields.Add(iPCField);
			}
			if (BindDir == IPCBindDirection.In || BindDir == IPCBindDirection.InOut)
			{
				IPCField iPCField2 = new IPCField();
				iPCField2.m_Src = Source;
				iPCField2.m_Dst = Dest;
				iPCField2.m_BindType = BindType;
				m_IPC.m_InFields.Add(iPCField2);
			}
		}

		/// <summary>
		/// Binds a literal value with no source name; it is added only to the outgoing list.
		/// </summary>
		public void BindValue(IPCBindType BindType, string Dest, object FieldValue, DataType FieldType)
		{
			IPCField iPCField = new IPCField();
			iPCField.m_Src = null;
			iPCField.m_Dst = Dest;
			iPCField.m_BindType = BindType;
			iPCField.m_Type = FieldType;
			iPCField.m_Value = FieldValue;
			m_IPC.m_OutFields.Add(iPCField);
		}

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
			{
				return base.InitializeLifetimeService();
			}
			return null;
		}

		/// <summary>
		/// Resolves the process ID by name and version through K2Sql and then loads that process.
		/// </summary>
		public Process GetProcess(string processName, int version)
		{
			int procID = K2Sql.GetProcID(processName, version, true);
			return K2Sql.GetProcess(procID);
		}

		/// <summary>
		/// Records the source process instance ID and event instance ID in the new IPC record so
		/// that the call can be traced back to this event.
		/// </summary>
		internal IPCEventContext(EventInstance EventInst)
		{
			m_EventInst = EventInst;
			m_ProcInst = EventInst.m_ProcInst;
			m_ActInstDest = EventInst.m_ActInstDest;
			IPC iPC = (m_IPC = new IPC());
			m_IPC.m_SrcProcInstID = m_ProcInst.m_ID;
			m_IPC.m_SrcEventInstID = m_EventInst.m_ID;
		}

		private void InternalDispose()
		{
			InternalDisposeManaged();
			GC.SuppressFinalize(this);
		}

		private void InternalDisposeManaged()
		{
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_ActInstDest != null)
			{
				m_ActInstDest = null;
			}
			if (m_IPC != null)
			{
				m_IPC = null;
			}
			RemotingServices.Disconnect(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				InternalDispose();
				return;
			}
			InternalDisposeManaged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
/// <summary>
/// One IPC field binding with defaults of empty names, TypeString and ProcData; Save and Load use
/// the same field order, so a change to one must be matched in the other.
/// </summary>
internal class IPCField : IDisposable
{
	public string m_Src = string.Empty;

	public string m_Dst = string.Empty;

	public SourceCode.KO.DataType m_Type = SourceCode.KO.DataType.TypeString;

	public object m_Value;

	public SourceCode.KO.IPCBindType m_BindType = SourceCode.KO.IPCBindType.ProcData;
	private void InternalDispose()
	{
		if (m_Value != null)
		{
			m_Value = null;
		}
		GC.SuppressFinalize(this);
	}

	private void InternalDisposeManaged()
	{
		if (m_Value != null)
		{
			m_Value = null;
		}
	}

	/// <summary>
	/// Writes the source name, the destination name, the type and bind type as single bytes, then
	/// the value. Data bindings use typed DataField serialization; XML and other bindings use
	/// Convert.ToString, which turns a null value into an empty string.
	/// </summary>
	public void Save(ArchiveX ar)
	{
		ar.AddString(m_Src);
		ar.AddString(m_Dst);
		// DataType and IPCBindType are cast to byte here, so their values must fit in one byte to
		// come back unchanged in Load.
		ar.AddByte((byte)m_Type);
		ar.AddByte((byte)m_BindType);
		switch (m_BindType)
		{
		default:
			ar.AddString(Convert.ToString(m_Value));
			break;
		case SourceCode.KO.IPCBindType.ProcData:
		case SourceCode.KO.IPCBindType.ActData:
			SourceCode.KO.DataField.SaveValueToArchive(ar, m_Type, m_Value);
			break;
		}
	}

	/// <summary>
	/// Mirrors Save. A non-data binding always loads its value as a string, so a null saved that
	/// way returns as an empty string.
	/// </summary>
	public void Load(ArchiveX ar)
	{
		m_Src = ar.GetString();
		m_Dst = ar.GetString();
		m_Type = (SourceCode.KO.DataType)ar.GetByte();
		m_BindType = (SourceCode.KO.IPCBindType)ar.GetByte();
		switch (m_BindType)
		{
		default:
			m_Value = ar.GetString();
			break;
		case SourceCode.KO.IPCBindType.ProcData:
		case SourceCode.KO.IPCBindType.ActData:
			m_Value = SourceCode.KO.DataField.LoadValueFromArchive(ar, m_Type);
			break;
		}
	}

	/// <summary>
	/// Both branches drop m_Value; only the disposing branch also suppresses finalization.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			InternalDispose();
			return;
		}
		InternalDisposeManaged();
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
