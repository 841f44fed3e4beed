/*
 * Represents one worklist item on the client and carries out its operations on the server through
 * m_Connection. Each operation builds an ArchiveX request of version, command name and arguments,
 * sends it with CallFunction, and disposes the request and any reply in a finally block. Reset
 * creates fresh process instance, activity destination, event and action objects, so the
 * constructors and LoadServer always leave non-null children. Three Save/Load pairs handle the
 * old, client and server layouts, each in one fixed field order, with later fields in the client
 * and server layouts gated on the archive version. Comments and attachments are fetched on first
 * read and cached.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// Worklist Item
	/// </summary>
	public class WorklistItem
	{
        #region Members

        /// <summary>
        /// Supplies the protocol version and carries every request; the parameterless constructor
        /// leaves it null, and Reset hands that same value to the new ProcessInstance.
        /// </summary>
        internal IInternalConnection m_Connection;

	    /// <summary>
	    /// Zero after construction and after Release; Release sends nothing unless this is
	    /// positive.
	    /// </summary>
	    internal int m_ID;
        internal ProcessInstance m_ProcInst;
        internal ActivityInstanceDestination m_ActInstDest;
        internal EventInstance m_EventInst;
        internal string m_Data;
        internal string m_SerialNumber;
        /// <summary>
        /// Drives the request contents: Available triggers an Open in Sleep and CheckOpen,
        /// Allocated blanks the allocated user in requests, and only Sleep allows GetWakeDate.
        /// </summary>
        internal WorklistStatus m_Status;
        internal Actions m_Actions;
        /// <summary>
        /// Sent in Open, Release, Redirect, Delegate and Sleep only while the status is not
        /// Allocated; an empty string is sent in its place otherwise.
        /// </summary>
        internal string m_AllocatedUser;
        /// <summary>
        /// Sent unchanged in every request that names the acting user.
        /// </summary>
        internal string m_ManagedUser;
        internal string m_Platform;
		#endregion Members


		#region Properties

		/// <summary>
		/// The unique ID for this worklist item
		/// </summary>
		public int ID => m_ID;

		/// <summary>
		/// The Process Instance object
		/// </summary>
		public ProcessInstance ProcessInstance => m_ProcInst;

        /// <summary>
        /// The ActivityInstanceDestination object for this worklist item
        /// </summary>
        public ActivityInstanceDestination ActivityInstanceDestination => m_ActInstDest;

        /// <summary>
        /// The EventInstance object
        /// </summary>
        public EventInstance EventInstance => m_EventInst;

        /// <summary>
        /// The data provided as part of the activity
        /// </summary>
        public string Data => m_Data;

		/// <summary>
		/// Unique serial number for this worklist item
		/// </summary>
        public string SerialNumber => m_SerialNumber;

        /// <summary>
        /// Status Flag
        /// </summary>
        public WorklistStatus Status => m_Status;

	    /// <summary>
        /// Actions available to client
        /// </summary>
        public Actions Actions => m_Actions;

        /// <summary>
        /// The user Name of the allocated user
        /// </summary>
        public string AllocatedUser => m_AllocatedUser;

        /// <summary>
        /// The list of delegated users of this worklist item
        /// </summary>
        public Destinations DelegatedUsers
        {
			// Every read makes a server round trip and returns a new Destinations list, identified
			// by the process instance, activity, activity instance and destination IDs plus the
			// allocated user.
			get
            {
                ArchiveX ar = null;
                ArchiveX ret = null;
                try
                {
	                ar = new ArchiveX();
                    ar.AddVersion(m_Connection.Version);
                    ar.AddString("GetDelegatedUsers");
                    ar.AddInt32(m_ProcInst.m_ID);
                    ar.AddInt32(m_ActInstDest.m_ActID);
                    ar.AddInt32(m_ActInstDest.m_ActInstID);
                    ar.AddInt32(m_ActInstDest.m_ID);
                    ar.AddString(m_AllocatedUser);
                    ar.Update();
                    ret = m_Connection.CallFunction(ar);

	                Destinations destinations = new Destinations();
                    // Destinations.Load reads a count and then that many destinations, keyed by
                    // name.
                    destinations.Load(ret);

	                return destinations;
                }
                finally
                {
                    // Both archives are disposed even when Load throws; ret is still null if
                    // CallFunction itself failed.
                    ar?.Dispose();
                    ret?.Dispose();
                }
			}
		}

        internal string m_instructionField;
        /// <summary>
        /// CR#737 Retrieves the instruction field as entered by the initiator of the process
        /// </summary>
        public string InstructionField
        {
            get { return m_instructionField; }
        }

        /// <summary>
        /// Converted to local time by the first constructor, stored as read by LoadClient, and
        /// given Unspecified kind by LoadServer.
        /// </summary>
        internal DateTime? m_dueDate = null;
        /// <summary>
        /// CR#838 Retrieves the date by which the activity has to be completed.  
        /// If this is not set for this activity, will return DateTime.MaxValue
        /// </summary>
        public DateTime DueDate
        {
            // With no due date the property returns DateTime.MaxValue rather than null, so callers
            // compare against that value.
            get { return m_dueDate.HasValue ? m_dueDate.Value : DateTime.MaxValue; }
        }
        
        #endregion Properties


        #region Methods

        /// <summary>
        /// Opens this item of the worklist
        /// </summary>
        public void Open(bool Alloc, [MarshalAs(UnmanagedType.U1)] bool IgnoreStatus)
		{
            ArchiveX ar = null;
		    ArchiveX ret = null;
			try
			{
				ar = new ArchiveX();
				ar.AddVersion(m_Connection.Version);
				ar.AddString("OpenWorklistItem");
				ar.AddString(m_SerialNumber);
				ar.AddString(m_Platform);
				ar.AddBool(Alloc);
				ar.AddBool(IgnoreStatus);
				ar.AddString(m_ManagedUser);
				// Version 12 and later requests carry one more string: empty for an Allocated
				// item, otherwise the allocated user.
				if (m_Connection.Version >= 12)
				{
					if (m_Status == WorklistStatus.Allocated)
						ar.AddString(string.Empty);
					else
						ar.AddString(m_AllocatedUser);
				}
				ar.Update();
				ret = m_Connection.CallFunction(ar);
				// LoadServer calls Reset before reading, so the process instance, destination,
				// event and actions objects are replaced by new ones filled from the reply.
				LoadServer(ret);
			}
            finally
			{
                ar?.Dispose();
                ret?.Dispose();
			}
		}

        /// <summary>
        /// Opens this item of the worklist
        /// </summary>
        public void Open(bool Alloc)
        {
            // Open(bool) passes IgnoreStatus false; Open() also asks for allocation.
            Open(Alloc, false);
        }

        /// <summary>
        /// Opens this item if necessary
        /// </summary>
        public void Open()
		{
			Open(true, false);
		}

        /// <summary>
        /// Releases this worklist item.
        /// </summary>
        public void Release()
        {
            ArchiveX ar = null;
            try
            {
                // With an ID of zero or less the method returns without contacting the server.
                if (m_ID > 0)
                {
                    ar = new ArchiveX();

                    ar.AddVersion(m_Connection.Version);
                    ar.AddString("ReleaseWorklistItem");
                    ar.AddInt32(m_ID); // Worklist ID
                    ar.AddString(m_ManagedUser);
                    // CR FB# 37967
                    if (m_Status != WorklistStatus.Allocated)
                        // CR#351: Allow the current allocated user of this item to release it. 
                        ar.AddString(m_AllocatedUser);
                    else
                        ar.AddString(string.Empty);
                    ar.Update();

                    m_Connection.CallFunction(ar);

                    // Local state is cleared only after CallFunction returns; if it throws, the
                    // ID, status and allocated user stay as they were.
                    m_AllocatedUser = string.Empty;
                    m_ID = 0;
                    m_Status = WorklistStatus.Available;
                }
            }
            finally
            {
                ar?.Dispose();
            }
        }

        /// <summary>
        /// Moves the workflow to specified activity
        /// </summary>
        public void GotoActivity(string Activity, [MarshalAs(UnmanagedType.U1)] bool Sync, [MarshalAs(UnmanagedType.U1)] bool ExpireAll)
		{
            ArchiveX ar = null;
			try
			{
				ar = new ArchiveX();

				// This request states version 14 regardless of the connection's version.
				ar.AddVersion(14);
				ar.AddString("GotoActivity");
				ar.AddInt32(m_ProcInst.m_ID);
				ar.AddString(Activity);
				ar.AddBool(Sync);
				// With ExpireAll false the current destination's activity name is sent; with true
				// an empty string is sent. The shorter overloads default ExpireAll to true and
				// Sync to false.
				if (!ExpireAll)
				{
					object actName = m_ActInstDest.m_Name;
					ar.AddString((string) actName);
				}
				else
					ar.AddString(string.Empty);
				ar.Update();

                m_Connection.CallFunction(ar);
			}
            finally
			{
                ar?.Dispose();
			}
		}

		/// <summary>
		/// Moves the workflow to the specified activity
		/// </summary>
		/// <param name="Activity"></param>
		/// <param name="Sync"></param>
		public void GotoActivity(string Activity, [MarshalAs(UnmanagedType.U1)] bool Sync)
		{
			GotoActivity(Activity, Sync, true);
		}

		/// <summary>
		/// Moves the workflow to the specified activity
		/// </summary>
		/// <param name="Activity"></param>
		public void GotoActivity(string Activity)
		{
			GotoActivity(Activity, false, true);
		}

        /// <summary>
        /// Redirect to another user.
        /// </summary>
        /// <param name="User">Distribution List Member</param>
        public void Redirect(string User)
        {
            ArchiveX ar = null;

            try
            {
                ar = new ArchiveX();

                ar.AddVersion(m_Connection.Version);
                ar.AddString("RedirectWorklistItem");
                // An Available item sends 0 as its worklist ID; the serial number follows in every
                // case.
                if (m_Status == WorklistStatus.Available)
                    ar.AddInt32(0);
                else
                    ar.AddInt32(m_ID);

                //  the user to delegate to
                ar.AddString(User);

                //  the find criteria
                ar.AddString(m_SerialNumber);

                //  client managed field for the original user
                ar.AddString(m_ManagedUser);
                
                // CR FB# 37967
                if (m_Status != WorklistStatus.Allocated)
                    // CR#351: Allow the current allocated user of this item to release it. 
                    ar.AddString(m_AllocatedUser);
                else
                    ar.AddString(string.Empty);
                ar.Update();
                m_Connection.CallFunction(ar);
            }
            finally
            {
                ar?.Dispose();
            }
        }

		/// <summary>
		/// Delegates the workflow to the specified destination(s)
		/// </summary>
		/// <param name="Destinations"></param>
		public void Delegate(Destinations Destinations)
		{
			ArchiveX ar = null;
			try
			{
				ar = new ArchiveX();

				ar.AddVersion(m_Connection.Version);
				ar.AddString("DelegateWorklistItem");
				ar.AddInt32(m_ID);
				// Destinations.Save writes the count, each destination and calls Update itself,
				// before the serial number and users are added.
				Destinations.Save(ar);
				ar.AddString(m_SerialNumber);
				ar.AddString(m_ManagedUser);
				// CR FB# 37967
				if (m_Status != WorklistStatus.Allocated)
					// CR#351: Allow the current allocated user of this item to release it. 
					ar.AddString(m_AllocatedUser);
				else
					ar.AddString(string.Empty);
				ar.Update();

                m_Connection.CallFunction(ar);
			}
            finally
			{
                ar?.Dispose();
			}
		}

		/// <summary>
		/// Delegates the workflow to the specified destination
		/// </summary>
		/// <param name="Destination"></param>
		public void Delegate(Destination Destination)
		{
			// Wraps the single destination in a new list so both overloads send the same request
			// layout.
			Destinations dsts = new Destinations();
			dsts.Add(Destination);
			Delegate(dsts);
		}

		/// <summary>
		/// Suspends service execution until the WorklistItem awakens
		/// </summary>
		public void Sleep(bool Flag, int Seconds)
		{
			// An Available item is opened with allocation first, so the ID and status sent below
			// come from the server's reply.
			if (m_Status == WorklistStatus.Available)
				Open(true, false);

            ArchiveX ar = null;
			try
			{
				ar = new ArchiveX();

				// Build the send ArchiveX object
				ar.AddVersion(m_Connection.Version);
				ar.AddString("SleepWorklistItem");
				ar.AddInt32(m_ID);
				ar.AddBool(Flag);
				ar.AddInt32(Seconds);
				ar.AddString(m_ManagedUser);
				if (m_Status != WorklistStatus.Allocated)
					// CR#351: Allow the current allocated user of this item to release it. 
					ar.AddString(m_AllocatedUser);
				else
					ar.AddString(string.Empty);
				ar.Update();

                m_Connection.CallFunction(ar);
				// Status changes locally only after the call succeeds: true sets Sleep, false sets
				// Open.
				if (Flag)
					m_Status = WorklistStatus.Sleep;
				else
					m_Status = WorklistStatus.Open;
			}
			finally
			{
                ar?.Dispose();
			}
		}

		/// <summary>
		/// Suspends service execution until the WorklistItem awakens
		/// </summary>
		public void Sleep(bool Flag)
		{
			// Passes -1 as the seconds value.
			Sleep(Flag, -1);
		}

		/// <summary>
		/// Indicates when this item is due to wake
		/// </summary>
		public DateTime GetWakeDate()
		{
			// Only an item in Sleep status queries the server; every other status throws with the
			// resource message.
			switch(m_Status)
			{
				case WorklistStatus.Sleep:
					ArchiveX ar = null;
					ArchiveX ret = null;
					try
					{
						ar = new ArchiveX();

						ar.AddVersion(m_Connection.Version);
						ar.AddString("GetAsyncItem");
						int iProcInstID = m_ProcInst.m_ID;
						ar.AddInt32(iProcInstID);
						ar.AddInt32(m_ID);
						// Asks for the asynchronous record of type WakeWorklistItem for this
						// process instance and worklist ID.
						ar.AddByte((byte) AsyncType.WakeWorklistItem);
						ar.Update();

						ret = m_Connection.CallFunction(ar);
						// The reply starts with a flag; when true a date follows and is returned
						// through ToLocalTime, otherwise DateTime.MinValue is returned.
						if (ret.GetBool())
						{
                            var dtUtc = ret.GetDateTime();
							return dtUtc.ToLocalTime();
						}
						return DateTime.MinValue;
					}
					finally
					{
                        ar?.Dispose();
                        ret?.Dispose();
					}
				default:
					throw new Exception(Global.m_RM.GetString("ErrorWorklistItemNotInSleepState"));
			}
	    }

        #endregion Methods

        #region Constructors, Destrutors

        /// <summary>
        /// The only constructor that takes a due date; a given value is converted to local time,
        /// and null leaves DueDate reporting MaxValue.
        /// </summary>
        internal WorklistItem(IInternalConnection con, string managedUser, string platform, string instructionField, DateTime? dueDate)
        {
            m_Connection = con;
            m_ID = 0;
            m_ProcInst = null;
            m_ActInstDest = null;
            m_EventInst = null;
            m_Data = string.Empty;
            m_SerialNumber = string.Empty;
            m_Status = WorklistStatus.Available;
            m_Actions = null;
            m_AllocatedUser = string.Empty;
            m_ManagedUser = managedUser;
            m_Platform = platform;
            m_instructionField = instructionField;
            m_dueDate = dueDate.HasValue ? (DateTime?)dueDate.Value.ToLocalTime() : null;
            // Reset replaces the null children assigned just above, so every constructed item has
            // a process instance, destination, event and empty actions list.
            Reset();
        }
        internal WorklistItem(IInternalConnection con, string managedUser, string platform, string instructionField)
        {
            m_Connection = con;
            m_ID = 0;
            m_ProcInst = null;
            m_ActInstDest = null;
            m_EventInst = null;
            m_Data = string.Empty;
            m_SerialNumber = string.Empty;
            m_Status = WorklistStatus.Available;
            m_Actions = null;
            m_AllocatedUser = string.Empty;
            m_ManagedUser = managedUser;
            m_Platform = platform;
            m_instructionField = instructionField;
            m_dueDate = null;
            Reset();
        }

        internal WorklistItem(IInternalConnection con, string ManagedUser, string Platform)
        {
            m_Connection = con;
            m_ID = 0;
            m_ProcInst = null;
            m_ActInstDest = null;
            m_EventInst = null;
            m_Data = string.Empty;
            m_SerialNumber = string.Empty;
            m_Status = WorklistStatus.Available;
            m_Actions = null;
            m_AllocatedUser = string.Empty;
            m_ManagedUser = ManagedUser;
            m_Platform = Platform;
            m_instructionField = null;
            m_dueDate = null;
            Reset();
        }

        internal WorklistItem(IInternalConnection con, string ManagedUser)
        {
            m_Connection = con;
            m_ID = 0;
            m_ProcInst = null;
            m_ActInstDest = null;
            m_EventInst = null;
            m_Data = string.Empty;
            m_SerialNumber = string.Empty;
            m_Status = WorklistStatus.Available;
            m_Actions = null;
            m_AllocatedUser = string.Empty;
            m_ManagedUser = ManagedUser;
            m_Platform = null;
            m_instructionField = null;
            m_dueDate = null;
            Reset();
        }

        /// <summary>
        /// Leaves connection, managed user and platform null; the children Reset creates are bound
        /// to that null connection.
        /// </summary>
        internal WorklistItem()
        {
            m_Connection = null;
            m_ID = 0;
            m_ProcInst = null;
            m_ActInstDest = null;
            m_EventInst = null;
            m_Data = string.Empty;
            m_SerialNumber = string.Empty;
            m_Status = WorklistStatus.Available;
            m_Actions = null;
            m_AllocatedUser = string.Empty;
            m_ManagedUser = null;
            m_Platform = null;
            m_instructionField = null;
            m_dueDate = null;
            Reset();
        }

        #endregion Constructors

        #region Internal Methods

        /// <summary>
        /// The activity destination is bound to the same ProcessInstance stored in m_ProcInst, and
        /// the new Actions refers back to this item. Cached comments and attachments are not
        /// cleared here.
        /// </summary>
        internal void Reset()
        {
            ProcessInstance procInst = new ProcessInstance(m_Connection);
            m_ProcInst = procInst;
            m_ActInstDest = new ActivityInstanceDestination(procInst);
            m_EventInst = new EventInstance();
            m_Actions = new Actions(this);
        }

        /// <summary>
        /// Opens with allocation only while the item is Available; other statuses are left alone.
        /// </summary>
        internal void CheckOpen()
        {
            if (m_Status == WorklistStatus.Available)
                Open(true, false);
        }

        /// <summary>
        /// Writes ID, status byte, data and serial number, then each child's old-format record;
        /// LoadOld reads the same order.
        /// </summary>
        internal void SaveOld(ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddByte((byte)m_Status);
            ar.AddString(m_Data);
            ar.AddString(m_SerialNumber);
            m_ProcInst.SaveOld(ar);
            m_ActInstDest.SaveOld(ar);
            m_EventInst.SaveOld(ar);
        }

        internal void LoadOld(ArchiveX ar, [MarshalAs(UnmanagedType.U1)] bool Reset)
        {
            // With Reset true the children are replaced before reading; with false their existing
            // objects are filled in place.
            if (Reset)
                this.Reset();

            m_ID = ar.GetInt32();
            m_Status = (WorklistStatus) ar.GetByte();
            m_Data = ar.GetString();
            m_SerialNumber = ar.GetString();
            m_ProcInst.LoadOld(ar);
            m_ActInstDest.LoadOld(ar);
            m_EventInst.LoadOld(ar);
        }

        internal void LoadOld(ArchiveX ar)
        {
            LoadOld(ar, true);
        }

        internal void SaveClient(ArchiveX ar)
        {
            ar.AddInt32(m_ID);
            ar.AddByte((byte) m_Status);
            ar.AddString(m_Data);
            ar.AddString(m_SerialNumber);
            m_ProcInst.SaveClient(ar);
            m_ActInstDest.SaveClient(ar);
            // The event's ID, priority and expected duration are written here directly, followed
            // by platform, allocated user, managed user, instruction and a flag-prefixed due date.
            EventInstance o = m_EventInst;
            ar.AddInt32(o.m_ID);
            ar.AddInt32(o.m_Priority);
            ar.AddInt32(o.m_ExpectedDuration);
            ar.AddString(m_Platform);
            ar.AddString(m_AllocatedUser);
            ar.AddString(m_ManagedUser);
            ar.AddString(m_instructionField);
            bool hasDate = m_dueDate.HasValue;
            ar.AddBool(hasDate);
            if (hasDate)
                ar.AddDateTime(m_dueDate.Value);
        }


		internal void LoadClient(ArchiveX ar, [MarshalAs(UnmanagedType.U1)] bool Reset)
		{
			if (Reset)
				this.Reset();

			m_ID = ar.GetInt32();
			m_Status = (WorklistStatus) ar.GetByte();
			m_Data = ar.GetString();
			m_SerialNumber = ar.GetString();
			m_ProcInst.LoadClient(ar);
			m_ActInstDest.LoadClient(ar);
			EventInstance o = m_EventInst;
			o.m_ID = ar.GetInt32();
			o.m_Priority = ar.GetInt32();
            o.m_ExpectedDuration = ar.GetInt32();
			// Each version threshold adds fields: 12 brings platform and both users, 31 the
			// instruction field, 50 the due-date flag and value. Fields not read keep what the
			// constructor set, since Reset does not touch them.
			if (ar.Version >= 12)
			{
				m_Platform = ar.GetString();
				m_AllocatedUser = ar.GetString();
				m_ManagedUser = ar.GetString();
                if (ar.Version >= 31)
                {
                    m_instructionField = ar.GetString();
                    if (ar.Version >= 50)
                    {
                        bool hasDate = ar.GetBool();
                        if (hasDate)
                        {
                            // Stored as read, without changing its DateTimeKind.
                            m_dueDate = ar.GetDateTime();
                        }
                    }
                }
			}
		}

		internal void LoadClient(ArchiveX ar)
		{
			LoadClient(ar, true);
		}

		/// <summary>
		/// Actions are written from version 10, platform and allocated user from 12, instruction
		/// from 31 and the due date from 50; the managed user is not written in this layout.
		/// </summary>
		internal void SaveServer(ArchiveX ar)
		{
			ar.AddInt32(m_ID);
			ar.AddByte((byte) m_Status);
			ar.AddString(m_Data);
			ar.AddString(m_SerialNumber);
			m_ProcInst.SaveServer(ar);
			m_ActInstDest.SaveServer(ar);
			m_EventInst.SaveServer(ar);

            if (ar.Version >= 10)
            {
				// Actions.SaveServer leaves out denied actions and adjusts its count.
				m_Actions.SaveServer(ar);
				if (ar.Version >= 12)
				{
					ar.AddString(m_Platform);
					ar.AddString(m_AllocatedUser); 
				}
                if (ar.Version >= 31)
                {
                    ar.AddString(m_instructionField);

                    if (ar.Version >= 50)
                    {
                        bool hasDate = m_dueDate.HasValue;
                        ar.AddBool(hasDate);
                        if (hasDate)
                            ar.AddDateTime(m_dueDate.Value);
                    }
                }
            }
        }

		internal void LoadServer(ArchiveX ar)
		{
			// Always resets first, so the actions list is rebuilt from the reply rather than
			// merged with earlier actions.
			Reset();

			m_ID = ar.GetInt32();
			m_Status = (WorklistStatus) ar.GetByte();
			m_Data = ar.GetString();
			m_SerialNumber = ar.GetString();
			m_ProcInst.LoadServer(ar);
			m_ActInstDest.LoadServer(ar);
			m_EventInst.LoadServer(ar);
			if (ar.Version >= 10)
			{
				// Reads the action count and each action's name, metadata and batchable flag into
				// the new Actions object.
				m_Actions.LoadServer(ar);
				if (ar.Version >= 12)
				{
					m_Platform = ar.GetString();
					m_AllocatedUser = ar.GetString();
                    if (ar.Version >= 31)
                    {
                        m_instructionField = ar.GetString();
                        if (ar.Version >= 50)
                        {
                            bool hasDate = ar.GetBool();
                            if (hasDate)
                            {
                                // The kind is set to Unspecified, so a later DueDate read returns
                                // the value without time zone information.
                                m_dueDate = DateTime.SpecifyKind(ar.GetDateTime(), DateTimeKind.Unspecified);
                            }
                        }

                    }
				}
			}
		}

		#endregion Internal Methods

		#region Comments and Attachments

        /// <summary>
        /// Gets a of comments, read only
        /// </summary>
        public System.Collections.Generic.IEnumerable<IWorkflowComment> Comments
        {
            // The first read fetches comments for this process instance and destination ID; later
            // reads return the same list, and AddComment does not update it.
            get
            {
                // get the comments if we don't have it
                if (m_comments == null)
                {
                    var wc = new WorkflowComment(m_Connection);
                    int actInstDestID = this.m_ActInstDest.m_ID;
                    int procID = this.m_ProcInst.m_ID;
                    m_comments = wc.GetComments(procID, actInstDestID);

                }
                return m_comments;
            }
        }
        /// <summary>
        /// Null until Comments is first read; the getter fetches again only while it is null.
        /// </summary>
        internal System.Collections.Generic.List<IWorkflowComment> m_comments;


        /// <summary>
        /// Gets a of attachments, read only
        /// </summary>
        public System.Collections.Generic.IEnumerable<IWorkflowAttachment> Attachments
        {
            get
            {
                // get the attachments if we don't have them
                if (m_attachments == null)
                {
                    var wa = new WorkflowAttachment(m_Connection);
                    int procID = this.m_ProcInst.m_ID;
                    // contextType is 1 when the destination ID is non-zero and 0 otherwise, and is
                    // passed on as a bool. Example: destination ID 0 gives false.
                    byte contextType = (byte)(m_ActInstDest.m_ID == 0 ? 0 : 1);
                    m_attachments = wa.GetAttachments(procID, 0, contextType != 0);
                }
                return m_attachments;
            }
        }
        /// <summary>
        /// Null until Attachments is first read; AddAttachment does not add to it.
        /// </summary>
        internal System.Collections.Generic.List<IWorkflowAttachment> m_attachments;


        /// <summary>
        /// Creates a new comment and initiates a save back to the database
        /// </summary>
        /// <param name="message">The message associated with the comment</param>
        /// <returns>A comment object</returns>
        public IWorkflowComment AddComment(string message)
        {
            // Creates a new WorkflowComment for each call and returns what its AddComment produces
            // for this process instance and destination.
            var wc = new WorkflowComment(m_Connection);
            int actInstDestID = this.m_ActInstDest.m_ID;
            int procID = this.m_ProcInst.m_ID;
            return wc.AddComment(procID, actInstDestID, message);
        }


        /// <summary>
        /// Creates a new attachment and initiates a save back to the database
        /// </summary>
        /// <param name="fileName">The filename of the attachment</param>
        /// <param name="content">A stream holding the attachment content, note this stream cannot be disposed as it is used during the send procedure</param>
        /// <returns>An attachment object</returns>
        public IWorkflowAttachment AddAttachment(string fileName, Stream content)
        {
            var wa = new WorkflowAttachment(m_Connection);
            int actInstDestID = this.m_ActInstDest.m_ID;
            int procID = this.m_ProcInst.m_ID;
            return wa.AddAttachment(procID, actInstDestID, fileName, content);
        }

        #endregion Comments and Attachments

    }
}
