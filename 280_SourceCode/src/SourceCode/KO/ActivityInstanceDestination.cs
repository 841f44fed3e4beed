using System.Collections.Generic;

using System.Diagnostics;
using System.Text;

namespace SourceCode.KO
{
	using SourceCode.Logging;
	using SourceCode.Workflow.Runtime;
	using Eventing;
	using System;

	/// <summary>
	/// Class ActivityInstanceDestination
	/// </summary>
    public class ActivityInstanceDestination : MarshalByRefObject, IDisposable
	{
		#region Fields

		internal int m_ID;
		internal ActivityInstance m_ActInst;
		internal ProcessInstance m_ProcInst;
		internal DataFields m_DataFields;
		internal XmlFields m_XmlFields;
		internal DateTime m_StartDate;
		internal DateTime m_FinishDate;
		internal ActInstDestStatus m_Status;
		internal EventInstances m_EventInsts;
		internal bool m_bUser;
		internal bool m_bGroup;
		internal User m_User;
		internal string m_InstanceData;
		internal int m_FieldID;
		internal int m_Slots;
		internal IWorklistItemContextBase m_WorklistData;
        internal bool m_WorklistDataLoaded;

		private Boolean m_Modified;
		private Boolean m_Serialized;
		private Boolean m_FieldsLoaded;
		private SucceedingRuleResult m_SucceedingRuleResult;
		private Sources m_Sources;
        private Destinations m_Destinations;
		
		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the activity.
		/// </summary>
		/// <value>The activity.</value>
		public Activity Activity
		{
			get
			{
				return m_ActInst.m_Activity;
			}
		}
		/// <summary>
		/// Gets the activity instance.
		/// </summary>
		/// <value>The activity instance.</value>
        public ActivityInstance ActivityInstance
		{
			get
			{
                return m_ActInst;
			}
		}
		/// <summary>
		/// Returns the ID of the Activity Destination.
		/// </summary>
		/// <value>The ID.</value>
		public Int32 ID
		{
			get
			{
				return m_ID;
			}
		}
		/// <summary>
		/// Gets the data fields.
		/// </summary>
		/// <value>The data fields.</value>
		public DataFields DataFields
		{
			// Fields load lazily on first access through either DataFields or XmlFields; both
			// share one flag, so one load fills both collections.
			get
			{
				//Data is loaded as required - check that this instance has been loaded already
				if (!m_FieldsLoaded)
				{
					//Load the information
					K2Sql.LoadFields(m_ProcInst, 3, m_FieldID, m_DataFields, m_XmlFields);
					//Create the data fields that are in the definition
					m_DataFields.CopyFromDef(m_ProcInst, this.Activity.m_DestDataFieldDefs);
					m_XmlFields.CopyFromDef(m_ProcInst, this.Activity.m_DestXmlFieldDefs);
					//Flag this instance so it is not Loaded again
					m_FieldsLoaded = true;
				}
				return m_DataFields;
			}
		}
		/// <summary>
		/// Gets the XML fields.
		/// </summary>
		/// <value>The XML fields.</value>
		public XmlFields XmlFields
		{
			get
			{
				//Data is loaded as required - check that this instance has been loaded already
				if (!m_FieldsLoaded)
				{
					//Load the information
					K2Sql.LoadFields(m_ProcInst, 3, m_FieldID, m_DataFields, m_XmlFields);
					//Create the data fields that are in the definition
					m_DataFields.CopyFromDef(m_ProcInst, this.Activity.m_DestDataFieldDefs);
					m_XmlFields.CopyFromDef(m_ProcInst, this.Activity.m_DestXmlFieldDefs);
					//Flag this instance so it is not Loaded again
					m_FieldsLoaded = true;
				}
				return m_XmlFields;
			}
		}
		/// <summary>
		/// Returns the Start Date of the Activity Destination.
		/// </summary>
		/// <value>The start date.</value>
		public DateTime StartDate
		{
			get
			{
				return m_StartDate;
			}
		}
		/// <summary>
		/// Returns the Finish Date of the Activity Destination.
		/// </summary>
		/// <value>The finish date.</value>
		public DateTime FinishDate
		{
			get
			{
				return m_FinishDate;
			}
		}
		/// <summary>
		/// Returns the Status of the Activity Destination.
		/// </summary>
		/// <value>The status.</value>
		public ActInstDestStatus Status
		{
			get
			{
				return m_Status;
			}
		}
		/// <summary>
		/// Returns all event instances of the Activity Destinations.
		/// </summary>
		/// <value>The event instances.</value>
		public EventInstances EventInstances
		{
			get
			{
				return m_EventInsts;
			}
		}
		/// <summary>
		/// Returns the user associated with an Activity Destination.
		/// </summary>
		/// <value>The user.</value>
		public User User
		{
			get
			{
				return m_User;
			}
		}

		/// <summary>
		/// Gets the instance data.
		/// </summary>
		/// <value>The instance data.</value>
		public string InstanceData
		{
			get
			{
				return m_InstanceData;
			}
		}
		/// <summary>
		/// Gets the destinations.
		/// </summary>
		/// <value>The destinations.</value>
		public Destinations Destinations
		{
			get
			{
				return m_Destinations;
			}
		}
		/// <summary>
		/// Gets the worklist data associated with an Activity Destination.
		/// </summary>
		/// <value>The worklist data.</value>
		public IWorklistItemContextBase WorklistData
		{
			get
			{
				// The flag stops a repeated database lookup when the first lookup returned null.
				if (m_WorklistData == null && !m_WorklistDataLoaded)
				{
					m_WorklistData = EvlaRix.K2SQLNewInt.GetWorklistBaseData(m_ProcInst.ID, ID); 

					m_WorklistDataLoaded = true;
				}

				return m_WorklistData;
			}
		}
		#endregion Properties

		#region MarshalByRefObject

		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases)
				return base.InitializeLifetimeService();
			else
				return null;	//make the remote lifetime infinite
		}

		#endregion

		#region Methods

		/// <summary>
		/// Executes the suc rule.
		/// </summary>
		public void ExecSucRule()
		{
			ProcessDebugStatus processDebugStatus = m_ProcInst.m_DebugStatus;
			// Only debug states between Empty (exclusive) and StepOut (inclusive) can pause here;
			// any other state runs the rule straight through.
			if (processDebugStatus > ProcessDebugStatus.Empty && processDebugStatus <= ProcessDebugStatus.StepOut)
			{
				// Pausing saves the previous process debug state, switches to Return and queues a
				// Flow state item for this destination, so the rule runs when debugging resumes.
				if (m_ActInst.m_DebugStatus == ActivityDebugStatus.StepEvent)
				{
					m_ActInst.SetStatus(ActInstStatus.Debug);
					m_ActInst.m_DebugStatus = ActivityDebugStatus.StepSucRule;
					m_ProcInst.m_PrevDebugStatus = m_ProcInst.m_DebugStatus;
					m_ProcInst.m_DebugStatus = ProcessDebugStatus.Return;
					m_ProcInst.m_RuntimeData.m_State.Add(new K2StateItem(State.Flow, this, ID), 0);
					return;
				}
			}
			// An expired destination is forced to a False result; a completed one keeps its
			// status; anything else is marked Completed before the rule is evaluated.
			switch (m_Status)
			{
				case ActInstDestStatus.Expired:
					{
						SucceedingRuleResult = SucceedingRuleResult.False;
						break;
					}
				case ActInstDestStatus.Completed:
					{
						break;
					}
				default:
					{
						SetStatus(ActInstDestStatus.Completed);
						break;
					}
			}
			// The rule is evaluated only when no result exists yet or the last run failed; a
			// stored True or False is reused.
			if (SucceedingRuleResult == SucceedingRuleResult.Error || SucceedingRuleResult == SucceedingRuleResult.Empty)
			{
				using (SucceedingRuleContext succeedingRuleContext = new SucceedingRuleContext(m_ProcInst, m_ActInst))
				{
					SucceedingRuleEvents.SucceedingRuleStartedEvent(succeedingRuleContext);
					K2Server.GetLogger().LogMessage("ProcessInstance.ExecSucRule", 25080L, m_ActInst.m_Activity.Name, m_ActInst.ID.ToString(), m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString());
					Activity activity = m_ActInst.m_Activity;
					if (m_ProcInst.ExecuteExtender(activity.m_SucRule, State.Flow, ContextType.SucceedingRule, succeedingRuleContext, m_ID, activity.m_Name, activity.m_Excep))
					{
						SucceedingRuleResult = (succeedingRuleContext.m_SucRule ? SucceedingRuleResult.True : SucceedingRuleResult.False);
						SourceCode.KO.Eventing.SucceedingRuleEvents.SucceedingRuleCompletedEvent(succeedingRuleContext);
						K2Server.GetLogger().LogMessage("ProcessInstance.ExecSucRule", 25170L, m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString(), m_ActInst.m_Activity.Name, "SucRule", SucceedingRuleResult.ToString());
					}
					else
					{
						// On extender failure the process goes to its error state and the method
						// returns before the finish date is set or any flow runs.
						SucceedingRuleResult = SucceedingRuleResult.Error;
						m_ProcInst.SetErrorState();
						SucceedingRuleEvents.SucceedingRuleCompletedEvent(succeedingRuleContext);
						K2Server.GetLogger().LogMessage("ProcessInstance.ExecSucRule", 25170L, m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString(), m_ActInst.m_Activity.Name, "SucRule", SucceedingRuleResult.ToString());
						return;
					}
				}
			}
			SetFinishDate(DateTime.Now);
			// A False result either hands the work to the next serial destination or waits until
			// enough destinations have completed.
			if (SucceedingRuleResult == SucceedingRuleResult.False)
			{
				if (m_ActInst.SerialInstance && m_ActInst.m_SerialDests.Count > 0)
				{
					// Serial destinations are consumed front-first; each False result removes one
					// and creates the next destination, with source 0.
					Destination destination = m_ActInst.m_SerialDests[0];
					m_ActInst.m_SerialDests.Remove(destination);
					ActivityInstanceDestination toActInstDest = m_ProcInst.CreateActInstDestUser(m_ActInst, destination);
					K2Sql.CreateDefaultActInstRights(toActInstDest, destination);
					m_ProcInst.AddNextActivityItem(null, toActInstDest);
					toActInstDest.Sources.Add(0);
					K2Server.GetLogger().LogMessage("ProcessInstance.ExecSucRule", 28059L, m_ActInst.m_Activity.Name, destination.Name);
					return;
				}
				else
				{
					int num = 0;
					foreach (ActivityInstanceDestination mActInstDest in m_ActInst.m_Destinations)
					{
						if (mActInstDest.m_Status == ActInstDestStatus.Completed)
						{
							num++;
						}
					}
					ActivityInstance mActInst = m_ActInst;
					int num2 = mActInst.m_Slots;
					// Zero slots means every destination must complete. Example: 3 destinations, 0
					// slots needs 3 completed; 2 slots needs 2.
					int num3 = ((num2 != 0) ? num2 : mActInst.m_Destinations.Count) ;
					// Too few completions so far: return without running flow and wait for further
					// destinations to finish.
					if (num < num3)
					{
						return;
					}
				}
			}
			ActivityInstance mActInst2 = m_ActInst;
			if (mActInst2.m_DebugStatus == ActivityDebugStatus.StepSucRule)
			{
				mActInst2.m_DebugStatus = ActivityDebugStatus.Return;
				ProcessInstance mProcInst = m_ProcInst;
				if (mProcInst.m_DebugStatus == ProcessDebugStatus.StepOut)
				{
					mProcInst.m_DebugStatus = ProcessDebugStatus.StepOver;
				}
			}
			// Flow continues only on True; a False that reached the slot count still finishes
			// debug stepping but does not run flow.
			if (SucceedingRuleResult == SucceedingRuleResult.True)
			{
				m_ProcInst.ExecFlow(m_ActInst);
			}
			if (m_ActInst.m_DebugStatus == ActivityDebugStatus.Return)
			{
				ProcessInstance mProcInst2 = m_ProcInst;
				mProcInst2.m_DebugResult = mProcInst2.m_RuntimeData.m_StateItem;
			}
		}
		#endregion Methods

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityInstanceDestination"/> class.
		/// </summary>
		/// <param name="ActInst">The act inst.</param>
		internal ActivityInstanceDestination(ActivityInstance ActInst)
		{
			m_ID = 0;
			m_ActInst = ActInst;
			m_ProcInst = ActInst.m_ProcInst;
			m_StartDate = DateTime.Now;
			m_FinishDate = DateTime.Now;
			m_Status = ActInstDestStatus.Active;
			m_EventInsts = null;
			m_bUser = false;
			m_bGroup = false;
			m_User = null;
			m_InstanceData = string.Empty;

			m_FieldID = 0;
			m_Slots = 0;
			m_Modified = false;
			m_Serialized = false;
			m_FieldsLoaded = false;
			m_SucceedingRuleResult = SucceedingRuleResult.Empty;
			m_Sources = new Sources();
			m_Destinations = new Destinations();
			m_DataFields = new DataFields();
			m_XmlFields = new XmlFields();
			m_EventInsts = new EventInstances(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityInstanceDestination"/> class.
		/// </summary>
		/// <param name="ProcInst">The proc inst.</param>
		/// <param name="ActInst">The act inst.</param>
		internal ActivityInstanceDestination(ProcessInstance ProcInst, ActivityInstance ActInst)
		{
			m_ID = 0;
			m_ActInst = ActInst;
			m_ProcInst = ProcInst;
			m_StartDate = DateTime.Now;
			m_FinishDate = DateTime.Now;
			m_Status = ActInstDestStatus.Active;
			m_EventInsts = null;
			m_bUser = false;
			m_bGroup = false;
			m_User = null;
			m_InstanceData = string.Empty;

			m_FieldID = 0;
			m_Slots = 0;
			m_Modified = false;
			m_Serialized = false;
			m_FieldsLoaded = false;
			m_SucceedingRuleResult = SucceedingRuleResult.Empty;
			m_Sources = new Sources();
			m_Destinations = new Destinations();
			m_DataFields = new DataFields();
			m_XmlFields = new XmlFields();
			m_EventInsts = new EventInstances(this);
			
		}

		internal void internalDispose()
		{
			internalDispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Drops references and disposes owned collections, then disconnects from remoting; the
		/// object cannot be used afterwards.
		/// </summary>
		internal void internalDispose(Boolean disposing)
		{
			if (m_ActInst != null)
				m_ActInst = null;
			if (m_ProcInst != null)
				m_ProcInst = null;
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

			if (m_EventInsts != null)
			{
				m_EventInsts.Dispose();
				m_EventInsts = null;
			}

			if (m_User != null)
				m_User = null;

			if (m_Sources != null)
			{
				if (m_Sources is IDisposable)
						((IDisposable)m_Sources).Dispose();
			
					m_Sources = null;
			}

			if (m_Destinations != null)
			{
				m_Destinations.Dispose();
				m_Destinations = null;

			}

			if (m_InstanceData != null)
			{
				m_InstanceData = null;
			}

			if (m_WorklistData != null)
			{
				if (m_WorklistData is IDisposable)
					((IDisposable)m_WorklistData).Dispose();

				m_WorklistData = null;
			}

			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		/// Determines whether this instance is modified.
		/// </summary>
		/// <returns><c>true</c> if this instance is modified; otherwise, <c>false</c>.</returns>
		internal Boolean IsModified()
		{
			return m_Modified;
		}
		/// <summary>
		/// Determines whether this instance is serialized.
		/// </summary>
		/// <returns><c>true</c> if this instance is serialized; otherwise, <c>false</c>.</returns>
		internal Boolean IsSerialized()
		{
			return m_Serialized;
		}
		/// <summary>
		/// Sets the saved.
		/// </summary>
		internal void SetSaved()
		{
			m_DataFields.SetSaved();
			m_XmlFields.SetSaved();
			m_EventInsts.SetSaved();
			m_Destinations.SetSaved();
			m_Serialized = true;
			m_Modified = false;
		}
		/// <summary>
		/// Saves the specified ar.
		/// </summary>
		/// <param name="ar">The ar.</param>
		internal void Save(ArchiveX ar)
		{
			// The write order must match Load exactly; any field added here needs a version check
			// in Load.
			ar.AddInt32(m_ID);
			// Only the name is stored; Load rebuilds the user, group or queue from it using the
			// m_bUser and m_bGroup flags.
			ar.AddString(GetDestinationName());
			ar.AddByte((byte)m_Status);
			ar.AddDateTime(m_StartDate);
			ar.AddDateTime(m_FinishDate);
			ar.AddByte((byte)m_SucceedingRuleResult);
			ar.AddInt32(m_FieldID);
			ar.AddBool(m_bUser);
			ar.AddInt32(m_Slots);
			ar.AddString(m_InstanceData);
			m_Sources.m_Items.Save(ar); 
			m_EventInsts.Save(ar);
			ar.AddBool(m_bGroup);
			m_Destinations.Save(ar);
		}
		/// <summary>
		/// Loads the specified ar.
		/// </summary>
		/// <param name="ar">The ar.</param>
		internal void Load(ArchiveX ar)
		{
			m_ID = ar.GetInt32();

			string name = ar.GetString();
			m_Status = (ActInstDestStatus)ar.GetByte();
			m_StartDate = ar.GetDateTime();
			m_FinishDate = ar.GetDateTime();
			m_SucceedingRuleResult = (SucceedingRuleResult)ar.GetByte();
			m_FieldID = ar.GetInt32();
			// Archives before version 7 carry no user flag, slots or instance data; versions 7 to
			// 9 hold an unused Int32 where slots would later go.
			if (ar.Version >= 7)
			{
				m_bUser = ar.GetBool();
				if (ar.Version < 10)
				{
					ar.GetInt32();
				}
				else
				{
					m_Slots = ar.GetInt32();
					m_InstanceData = ar.GetString();
				}
			}
			if (m_bUser)
                SetUser(name);
			// Archives older than version 4 hold no sources, so a single source 0 is assumed.
			if (ar.Version >= 4)
			{
				m_Sources.m_Items.Load(ar); 
			}
			else
			{
				m_Sources.Add(0);
			}
			m_EventInsts.Load(ar);
			if (ar.Version >= 12)
			{
				byte groupLoadTest;
				groupLoadTest = Convert.ToByte(ar.GetBool());
				m_bGroup = Convert.ToBoolean(groupLoadTest);
				
				// The group is set after the user, so a group flag takes priority over the user
				// read earlier.
				if (groupLoadTest > 0)
					SetGroup(name);

				if (ar.Version >= 13)
				{
					m_Destinations.Load(ar);
				}
			}
			// Neither user nor group means the name is a queue name.
			if (!(m_bUser || m_bGroup))
				SetQueue(name);
			// Loading registers this destination with the process instance, so each load adds one
			// entry.
			m_ProcInst.m_ActInstDests.Add(this);
			m_Serialized = true;
			m_Modified = false;
		}
		/// <summary>
		/// Expires this instance.
		/// </summary>
		internal void Expire()
		{
			ActInstDestStatus mStatus = m_Status;
			// Only Active or Error destinations expire; completed or already expired ones keep
			// their finish date.
			if ((mStatus == ActInstDestStatus.Active || mStatus == ActInstDestStatus.Error))
			{
				foreach (EventInstance mEventInst in m_EventInsts)
				{
					mEventInst.Expire();
				}
				m_Status = ActInstDestStatus.Expired;
				m_FinishDate = DateTime.Now;
				m_Modified = true;
			}
		}
		/// <summary>
		/// Removes this instance.
		/// </summary>
		internal void Remove()
		{
			if (HasWorklist())
			{
				m_ProcInst._Worklist.RemoveActInstDest(this);
			}

			// Only an Active status changes to Expired here; any other status stays as it is.
			if (m_Status == ActInstDestStatus.Active)
			{
				m_Status = ActInstDestStatus.Expired;
				m_Modified = true;
			}

			foreach (EventInstance mEventInst in m_EventInsts)
			{
				mEventInst.Remove();
			}
		}

		/// <summary>
		/// Sets the status.
		/// </summary>
		/// <param name="val">The new status.</param>
		internal void SetStatus(ActInstDestStatus val)
		{
			m_Status = val;
			m_Modified = true;
		}

		/// <summary>
		/// Gets the succeeding rule result.
		/// </summary>
		/// <value>The result.</value>
		internal SucceedingRuleResult SucceedingRuleResult
		{
			get
			{
				return m_SucceedingRuleResult; 
			}
			set
			{
				m_SucceedingRuleResult = value;
				m_Modified = true;
			}
		}

		/// <summary>
		/// Sets the start date.
		/// </summary>
		/// <param name="val">The new start date.</param>
		internal void SetStartDate(DateTime val)
		{
			m_StartDate = val;
			m_Modified = true;
		}
		/// <summary>
		/// Sets the finish date.
		/// </summary>
		/// <param name="val">The new finish date.</param>
		internal void SetFinishDate(DateTime val)
		{
			m_FinishDate = val;
			m_Modified = true;
		}
		/// <summary>
		/// Copies the act fields.
		/// </summary>
		internal void CopyActFields()
		{
			m_DataFields.CopyFromDef(m_ProcInst, m_ActInst.m_Activity.m_DestDataFieldDefs);
			m_XmlFields.CopyFromDef(m_ProcInst, m_ActInst.m_Activity.m_DestXmlFieldDefs);
			m_FieldsLoaded = true;
			m_FieldID = m_ProcInst.GetNewID();
		}
		/// <summary>
		/// Sets the user.
		/// </summary>
		/// <param name="user">The user.</param>
		internal void SetUser(string user)
		{
			// Null or empty names are ignored and leave the current assignment unchanged; the same
			// holds for SetGroup and SetQueue.
			if (!(string.IsNullOrEmpty(user)))
			{
				m_bUser = true;
				m_User = new User(user);
				m_bGroup = false;
				m_Modified = true;
			}
		}
		/// <summary>
		/// Sets the group.
		/// </summary>
		/// <param name="group">The group.</param>
		internal void SetGroup(string group)
		{
			if (!(string.IsNullOrEmpty(group)))
			{
				m_bGroup = true;
				m_User = new User( group, true);
				m_bUser = false;
				m_Modified = true;
			}
		}
		/// <summary>
		/// Sets the queue.
		/// </summary>
		/// <param name="queue">The queue.</param>
		internal void SetQueue(string queue)
		{
			if (!(string.IsNullOrEmpty(queue)))
			{
				m_bUser = false;
				m_bGroup = false;
				m_User = new User(queue);
				m_Modified = true;
			}
		}
		/// <summary>
		/// Sets the single instance.
		/// </summary>
		internal void SetSingleInstance()
		{
			m_bUser = false;
			m_bGroup = false;
			m_User = null;
			m_Modified = true;
		}

		/// <summary>
		/// Determines whether [has worklist].
		/// </summary>
		/// <returns><c>true</c> if [has worklist]; otherwise, <c>false</c>.</returns>
		internal Boolean HasWorklist()
		{
			foreach (EventInstance mEventInst in m_EventInsts)
			{
				if (mEventInst.m_EventListType == EventListType.Worklist)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Gets the name of the destination.
		/// </summary>
		internal string GetDestinationName()
		{
			if (m_User != null)
				return (m_bUser || m_bGroup) ? m_User.FQN : m_User.Name;
			else
				return "K2Server";
		}
		#endregion Methods

		#region IDisposable Members

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				internalDispose();
			}
			else
			{
				internalDispose(false);
			}
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		internal Sources Sources
		{
			get
			{
				return m_Sources;
			}
		}
		#endregion
		
	}
}
