using System;


using System.Collections;
using System.Collections.Generic;
using SourceCode.Workflow;
using System.Runtime.Remoting;
using System.Linq;

namespace SourceCode.KO
{
	#region Public Classes
	/// <summary>
	/// Represents a client event action context when a worklist item is Completed, Ignored, or Redirected.
	/// </summary>
	public class ClientEventActionContext : MarshalByRefObject, IDisposable
	{
		#region Declarations

		internal string m_ActionName = String.Empty;
		internal ActionType m_ActionType = ActionType.Client;

		internal EventInstance m_EventInst = null;
		internal string m_SerialNumber = String.Empty;

		internal bool m_bUpdate = false;

		internal bool m_bFinish = false;

		internal bool m_bGotoActivity = false;
		internal bool m_bSync = false;
        /// <summary>
        /// Defaults to true, so GotoActivity calls that do not pass the flag expire everything.
        /// </summary>
        internal bool m_bExpireAll = true;
		internal Activity m_GotoActivity;

		internal bool m_bSleep = false;
		internal int m_SleepSeconds = 0;
		/// <summary>
		/// A value of 0 for m_WorklistID in the WorklistSlot lookup means it is not set.
		/// </summary>
		internal bool m_SleepFlag = true;
		internal bool m_bRedirect = false;
		internal string m_RedirectUser = String.Empty;

		internal int m_WorklistID = 0;
		internal bool m_bRelease = false;

		#endregion

		#region Public Properties

		/// <summary>
		/// The Process Instance this Event Instance relates to.
		/// </summary>
		public ProcessInstance ProcessInstance 
		{
			get 
			{
				return m_EventInst.m_ProcInst; 
			}
		}

		/// <summary>
		/// The Activity Destination Instance this Event Instance relates to.
		/// </summary>
		public ActivityInstanceDestination ActivityInstanceDestination 
		{
			get 
			{
				return m_EventInst.m_ActInstDest; 
			}
		}

		/// <summary>
		/// Gets the Worklist Slot this event action context relates to.
		/// </summary>
		public Slot WorklistSlot
		{
			get
			{
				// Looks up the slot by m_WorklistID each time it is read. It can return nothing if
				// no slot matches.
				return m_EventInst.m_ActInstDest.m_ActInst.m_WorklistSlots.Find(m_WorklistID);
			}
		}

		/// <summary>
		/// Gets the Event this Event Instance relates to.
		/// </summary>
		public Event Event 
		{
			get 
			{
				return m_EventInst.m_Event; 
			}
		}

		/// <summary>
		/// Provides (and allows) access to the definition of the Strings used by this Process Instance.
		/// </summary>
		public StringTable StringTable 
		{
			get 
			{
				return m_EventInst.m_ProcInst.m_Process.m_StringTable; 
			}
		}

		/// <summary>
		/// Gets the Serial Number that is associated with this instance of an active activity.
		/// </summary>
		public string SerialNumber
		{
			get
			{ 
				return m_SerialNumber; 
			}
		}

		/// <summary>
		/// Gets the Action Name that is associated with this event.
		/// </summary>
		public string ActionName
		{
			get
			{ 
				return m_ActionName; 
			}
		}

		public void GotoActivity(string Activity, bool sync, bool expireAll)
		{
			// The lookup is by activity name. If no activity is found, a message (28004) is logged
			// and thrown, so the flags below are set only for a valid target.
			m_GotoActivity = this.ProcessInstance.Process.Activities.Find(Activity);
			if(m_GotoActivity == null)
				K2Server.GetLogger().ThrowLogMessage("ClientEventActionContext.GotoActivity", 28004, null);
			m_bGotoActivity = true;
			m_bSync = sync;
            // The last GotoActivity call wins; it replaces the target and the flags set by earlier
            // calls.
            m_bExpireAll = expireAll;
		}

		public void GotoActivity(string Activity, bool sync)
		{
			this.GotoActivity(Activity, sync, true);
		}

		public void GotoActivity(string Activity)
		{
			this.GotoActivity(Activity, false);
		}

		public void Redirect(string User)
		{
			m_bRedirect = true;
			m_RedirectUser = User;
		}

		public void Release()
		{
			m_bRelease = true;
		}

		public void Sleep(bool Flag, int Seconds)
		{
			m_bSleep = true;
			m_SleepFlag = Flag;
			m_SleepSeconds = Seconds;
		}

		public void Update()
		{
			// Update cancels an earlier Finish; a later Finish sets the finish flag again.
			m_bUpdate = true;
			m_bFinish = false;
		}

		/// <summary>
		/// This method signals the system that the current Event Instance has been completed and should be expired.
		/// </summary>
		/// <param name="sync">Whether the finish is to be processed synchronously.</param>
		public void Finish(bool sync)
		{
			m_bFinish = true;
			// Finish and GotoActivity both set m_bSync, so whichever runs last decides it.
			m_bSync = sync;
		}

		/// <summary>
		/// Context method to signal the system that the current Event Instance has completed its execution and to Expire it.
		/// </summary>
		public void Finish()
		{
			this.Finish(false);
		}

		/// <summary>
		/// Ensures that this particular instance is using leases if supported by the Framework.
		/// </summary>
		/// <returns>Object representing the policy for the lease of this particular lifetime.</returns>
		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();

			return null;
		}

		#endregion

		#region Internal Methods

		internal ClientEventActionContext()
		{
		}

		#endregion

		private void DisposeManagedResources()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		void ReleaseResources()
		{
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}

			if (m_GotoActivity != null)
			{
				m_GotoActivity = null;
			}

			RemotingServices.Disconnect(this);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeManagedResources();
			}
			else
			{
				ReleaseResources();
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

	/// <summary>
	/// Lets a client event create worklist items for one event instance and exposes that event's
	/// context.
	/// </summary>
	public class ClientEventContext : MarshalByRefObject, IDisposable
	{
		#region Declarations

		/// <summary>
		/// Event Instance this server object is managing interaction with.
		/// </summary>
		internal EventInstance m_EventInst;

		/// <summary>
		/// Worklist reference from Process Instance.
		/// </summary>
		internal Worklist m_Worklist;

		/// <summary>
		/// Serial number of the <c>EventInstance</c> 
		/// </summary>
		internal string m_SerialNumber;

		/// <summary>
		/// Specifies whether credentials are to be verified for this client event context.
		/// </summary>
		internal bool m_VerifyCredentials;

		#endregion

		#region Public Properties

		/// <summary>
		/// The <see cref="ProcessInstance"/> that this <see cref="EventInstance"/> relates to.
		/// </summary>
		public ProcessInstance ProcessInstance 
		{
			get 
			{
				return m_EventInst.m_ProcInst; 
			}
		}

		/// <summary>
		/// The <see cref="ActivityInstanceDestination"/> that this <see cref="EventInstance"/> relates to.
		/// </summary>
		public ActivityInstanceDestination ActivityInstanceDestination 
		{
			get 
			{
				return m_EventInst.m_ActInstDest; 
			}
		}

		/// <summary>
		/// The <see cref="Event"/> that this <see cref="EventInstance"/> relates to.
		/// </summary>
		public Event Event 
		{
			get 
			{
				return m_EventInst.m_Event; 
			}
		}

		/// <summary>
		/// The <see cref="EventInstance"/> that this <see cref="ClientEventContext"/> is being executed to cover.
		/// </summary>
		public EventInstance EventInstance 
		{
			get 
			{
				return m_EventInst; 
			}
		}

		/// <summary>
		/// Generated Serial Number of this <see cref="EventInstance"/>.
		/// </summary>
		public string SerialNumber
		{
			get 
			{ 
				return m_SerialNumber; 
			}
		}

		/// <summary>
		/// The <see cref="StringTable"/> of the <see cref="ProcessInstance"/> that this <see cref="EventInstance"/> relates to.
		/// </summary>
		public StringTable StringTable 
		{
			get 
			{
				return m_EventInst.m_ProcInst.m_Process.m_StringTable; 
			}
		}

		public bool VerifyCredentials
		{
			get 
			{
				return m_VerifyCredentials; 
			}
			set 
			{ 
				m_VerifyCredentials = value; 
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a worklist item for all the target users. If the Worklist does not exist it will be created. Then adds a Platform/Data
		/// pair to the worklist for this activity instance for the current user.
		/// </summary>
		/// <param name="platform">The execution agent to be executed to perform this particular worklist item.</param>
		/// <param name="data">The data used by the execution agent to perform this particular worklist item.</param>
		/// <param name="instructionField">The value of the Instructions Field for the worklist item.</param>
		/// <param name="dueDate">The Due Date for the worklist item.</param>
		public void AddWorklist(string platform, string data, string instructionField, DateTime? dueDate)
		{
			int slots = 0;
			int cnt = 1;
			// A user destination always aims for one item. Otherwise, serial activities aim for
			// one item and non-serial ones for the activity's Slots. Only the shortfall against
			// the current worklist count is added.
			if (!m_EventInst.ActivityInstanceDestination.m_bUser)
			{
				slots = m_Worklist.Count;

				if (!m_EventInst.ActivityInstanceDestination.ActivityInstance.SerialInstance)
					cnt = m_EventInst.m_ActInstDest.m_ActInst.Slots;
			}
			if (slots < cnt)
			{
				int i;
				// For example, Slots 3 with 1 existing entry adds 2. If there are as many entries
				// as the target or more, nothing is added.
				for (i = cnt - slots; i > 0; --i)
				{
					WorklistSlot wlSlot = new WorklistSlot(m_EventInst);
                    if (m_Worklist.Add(wlSlot, platform, data, instructionField, dueDate))
                    {
                        // The destination's slot counter goes up only when Worklist.Add reports
                        // success.
                        m_EventInst.m_ActInstDest.m_Slots++;
                    };
				}
			}

		}

		public void AddWorklist(string platform, string data, string instructionField)
		{
            DateTime? dueDate = null;
			// A null due date means the worklist item has no due date.
			this.AddWorklist(platform, data, instructionField, dueDate);
		}

		public void AddWorklist(string Platform, string Data)
		{
			this.AddWorklist(Platform, Data, null);
		}

		/// <summary>
		/// Ensures that this particular instance is using leases if supported by the Framework.
		/// </summary>
		/// <returns>Object representing the policy for the lease of this particular lifetime.</returns>
		public override object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();

			return null;
		}

		#endregion

		#region Internal Methods

        /// <summary>
        /// Creates a new <see cref="ClientEventContext"/> object from the specified <see cref="EventInstance"/>.
        /// </summary>
        /// <param name="EventInst"></param>
        internal ClientEventContext(EventInstance EventInst)
        {
            //Save the Event
            m_EventInst = EventInst;

            m_Worklist = EventInst.m_ProcInst._Worklist;

            m_VerifyCredentials = true;

            // Looks up the layer entry for this event by the process's layer name and the event
            // code. A missing layer name or code gives null here.
            LayerEntry layerEntry = (LayerEntry)((IDictionary)EventInst.m_ProcInst.m_Process.m_Layers[EventInst.m_ProcInst.m_LayerName])[EventInst.m_Event.m_Code];
            // These two extenders get a serial number built from the event instance id. All others
            // use the activity destination id, so one serial number covers every event under that
            // destination.
            if ((layerEntry != null) && (String.Equals(layerEntry.m_ExtenderName.ToUpper(), "K2_2003EXTENDER") ||
                                          String.Equals(layerEntry.m_ExtenderName.ToUpper(), "INTEROPCODEEXTENDER")))
                m_SerialNumber = Module1.GetActivityKey(EventInst.m_ProcInst.m_ID, EventInst.m_ID);
            else
                m_SerialNumber = Module1.GetActivityKey(EventInst.m_ProcInst.m_ID, EventInst.m_ActInstDest.m_ID);
        }

		#endregion

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	    protected virtual void Dispose(bool disposing)
	    {
			if (disposing)
			{
				ReleaseResources();
				// Suppress finalization.
				GC.SuppressFinalize(this);
			}
			else
			{
				ReleaseResources();
			}
	    }

		void ReleaseResources()
		{
			
			// Drops the references to the event instance and worklist and disconnects from
			// remoting. The properties that read m_EventInst throw after this.
			if (m_EventInst != null)
			{
				m_EventInst = null;
			}
			
			if (m_Worklist != null)
			{
				m_Worklist = null;
			}

			RemotingServices.Disconnect(this);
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

	/// <summary>
	/// Internal class used by the K2 Server at run time to store information about each Event the server extenders
	/// referenced in the layer definitions.
	/// </summary>
	internal class LayerEntry
	{
		#region Declarations
		/// <summary>
		/// The unique <see cref="Guid"/> of the event referenced in the layer definitions.
		/// </summary>
		public Guid m_Guid;

		/// <summary>
		/// The <see cref="Guid"/> that is used as the credentials by the server event extender that holds the event.
		/// </summary>
		public Guid m_CredentialGuid;

		/// <summary>
		/// Name of the .NET Assembly used as the K2 Server Event Extender.
		/// </summary>
		public string m_ExtenderName;

		/// <summary>
		/// Event specific data being stored for the related server event.
		/// </summary>
		public string m_ExtenderData;
		#endregion
	}

	#endregion

}
