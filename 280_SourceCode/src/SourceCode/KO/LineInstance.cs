/*
 * Records one pass along a line from a start activity instance to a finish activity instance,
 * together with the outcome of its line rule. ExecLineRule runs the rule through the process
 * instance's extender and stores Pass, Fail or Error through SetResult, which marks the instance
 * modified. Save and Load write and read IDs, the result and version-dependent flags in one fixed
 * order. Load also links the instance back into its activity instances, and when the line ID is
 * missing from the current process definition it searches earlier process versions. Activity
 * instances may be held only as IDs and are resolved on first use by the two instance properties.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
	/// <summary>
	/// Summary description for LineInstance.
	/// </summary>
	public class LineInstance : MarshalByRefObject, IDisposable
	{
		#region DataMembers
		/// <summary>
		/// Starts true; exposed as MustKeepState, and LineInstances keeps or writes an archived
		/// instance only while this is true.
		/// </summary>
		internal bool m_MustSave = true;
		internal bool m_Serialized = false;
		/// <summary>
		/// Set by SetResult and, when asked, by SetFinishActivityInstance; cleared by SetSaved and
		/// Load.
		/// </summary>
		internal bool m_Modified = false;

		internal int m_ID;

		internal ProcessInstance m_ProcInst;
		internal Line m_Line;
		internal LineRuleResult m_Result;
		/// <summary>
		/// The ID fields keep the link when the object reference is null, so Save can still write
		/// it and the properties can resolve it later.
		/// </summary>
		private int m_StartActivityInstanceID;
		private ActivityInstance m_StartActivityInstance;
		private int m_FinishActivityInstanceID;
		private ActivityInstance m_FinishActivityInstance;
		private bool m_Archived = false;
		#endregion

		#region ReadOnly Properties
		public int ID
		{
			get
			{
				return m_ID;
			}
		}
		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}
		public Line Line
		{
			get
			{
				return m_Line;
			}
		}
		public ActivityInstance StartActivityInstance
		{
			get
			{
				// Resolve the activity instance from its ID if it is not linked yet.
				if (m_StartActivityInstance == null)
				{
					int val = m_StartActivityInstanceID;
					// An ID of zero or less counts as no start activity instance and leaves the
					// field null.
					if (val > 0)
						m_StartActivityInstance = ProcessInstance.GetCachedActivityInstance(val);
				}

				return m_StartActivityInstance;
			}
		}

		public ActivityInstance FinishActivityInstance
		{
			get
			{
				// Resolve the activity instance from its ID if it is not linked yet.
				if (m_FinishActivityInstance == null)
				{
					int val = m_FinishActivityInstanceID;
					// Linking goes through SetFinishActivityInstance with false, which also sets
					// m_Modified to false.
					if (val > 0)
						SetFinishActivityInstance(ProcessInstance.GetCachedActivityInstance(val),
							false);
				}

				return m_FinishActivityInstance;
			}
		}
		public LineRuleResult Result
		{
			get
			{
				return m_Result;
			}
		}

		public bool MustKeepState
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_MustSave;
			}
		}
		#endregion
		#region Remoting
		public override Object InitializeLifetimeService()
		{
			// Returning null gives the remoted object an unlimited lifetime when leases are turned
			// off.
			if (K2Server.m_MakeUseOfLeases == false)
				return null;

			return base.InitializeLifetimeService();
		}
		#endregion

		#region Methods
		public void ExecLineRule()
		{
			LineRuleContext ctx = new LineRuleContext(m_ProcInst, this);
			try
			{
				SourceCode.KO.Eventing.LineRuleEvents.LineRuleStartedEvent(ctx);
				// Reading StartActivityInstance here resolves it from its ID if needed, so the
				// field used on the next call is set.
				K2Server.GetLogger().LogMessage("ProcessInstance.ExecLine", 25100L, m_Line.Name, ID.ToString(), StartActivityInstance.Activity.Name, StartActivityInstance.ID.ToString(), m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString());
				Line line = m_Line;
				if (m_ProcInst.ExecuteExtender(line.m_LineRule, State.Flow, ContextType.LineRule, ctx, m_StartActivityInstance.m_ID, line.m_Name, line.m_Exception))
				{
					// The extender returned true, so the context's LineRule value decides between
					// Pass and Fail.
					LineRuleResult result = (ctx.LineRule ? LineRuleResult.Pass : LineRuleResult.Fail);
					SetResult(result);
					SourceCode.KO.Eventing.LineRuleEvents.LineRuleCompletedEvent(ctx);
				}
				else
				{
					// A failed extender call marks both this line and the whole process instance
					// as being in error.
					SetResult(LineRuleResult.Error);
					m_ProcInst.SetErrorState();
					SourceCode.KO.Eventing.LineRuleEvents.LineRuleCompletedEvent(ctx);
				}
			}
			finally
			{
                ((IDisposable)ctx)?.Dispose();
			}
			// Logged after the context is disposed, with the result set above.
			K2Server.GetLogger().LogMessage("ProcessInstance.ExecLine", 25170L, m_ProcInst.m_Process.Name, m_ProcInst.m_ID.ToString(), m_Line.Name, "LineRule", Result.ToString());

		}
		#endregion

		#region Construction/Destruction
		/// <summary>
		/// A new instance has ID zero, an Empty result and no finish activity instance until one is
		/// set.
		/// </summary>
		internal LineInstance(ProcessInstance ProcInst, Line Line, ActivityInstance StartActInst)
		{
			m_ProcInst = ProcInst;
			m_ID = 0;
			m_Line = Line;
			m_Result = LineRuleResult.Empty;
			m_StartActivityInstance = StartActInst;
			m_FinishActivityInstance = null;
		}
		/// <summary>
		/// Used by Load, which fills in the line, IDs and activity instances afterwards.
		/// </summary>
		internal LineInstance(ProcessInstance ProcInst)
		{
			m_ProcInst = ProcInst;
			m_ID = 0;
			m_Line = null;
			m_Result = LineRuleResult.Empty;
			m_StartActivityInstance = null;
			m_FinishActivityInstance = null;
		}

		#region Dispose
		protected virtual void Dispose(bool bDisposing)
		{
			//Set large fields to null.
			DisposeData(bDisposing);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		internal void DisposeData(bool disposing)
		{
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_Line != null)
			{
				m_Line = null;
			}
			if (m_StartActivityInstance != null)
			{
				m_StartActivityInstance = null;
			}
			if (m_FinishActivityInstance != null)
			{
				m_FinishActivityInstance = null;
			}
			// The object is disconnected from remoting after its references are dropped.
			RemotingServices.Disconnect(this);
		}
		#endregion

		#endregion

		#region Setters
		internal void SetSaved()
		{
			m_Serialized = true;
			m_Modified = false;
		}

		internal void Save(ArchiveX ar)
		{
			ar.AddInt32(m_ID);
			// A missing line is written as 0, which Load reads back as no line.
			ar.AddInt32(m_Line == null ? 0 : m_Line.m_ID);
			// The linked instance's ID is written when present, otherwise the stored ID, so an
			// unresolved link survives a save.
			ar.AddInt32(m_StartActivityInstance == null ? m_StartActivityInstanceID : m_StartActivityInstance.m_ID);
			int val = (m_FinishActivityInstance == null ? m_FinishActivityInstanceID : m_FinishActivityInstance.m_ID);
			ar.AddInt32(val);
			ar.AddByte((byte)m_Result);

			// The field order must match Load exactly. The MustSave flag is written only for
			// version 15 or later, and Archived only for version 31 or later, as Load reads them.
			if (ar.Version >= 15)
			{
				ar.AddBool(m_MustSave);
			}

			if (ar.Version >= 31)
			{
				ar.AddBool(m_Archived);
			}
		}
		internal void Load(ArchiveX ar)
		{
			m_ID = ar.GetInt32();
			int iID = ar.GetInt32();
			if (ar.Version < 10)
			{
				// We changed the CompatibilitySeed number ranges, so that we could reuse Batch Activities.
				// This means that all serialized IDs have to be adjusted.
				iID += K2Sql.GetCompatibilitySeedAlteration("Line");
			}

			if (iID == 0)
			{
				m_Line = null;
			}
			else
			{
				// When the ID is not in the current definition and the version is above 1,
				// versions are searched from the newest older one down. A match is then looked up
				// by name in the current definition, and the old version's line is used only if
				// that fails. Example: at version 3, versions 2 and then 1 are tried.
				Line line = m_ProcInst.m_Process.m_Lines.Find(iID);
				m_Line = line;
				if (line == null &&
					(m_ProcInst.m_Process.m_Version - 1) > 0)
				{
					for (int i = m_ProcInst.m_Process.m_Version - 1; i > 0; i--)
					{
						Process proc = K2Sql.GetProcess(K2Sql.GetProcID(m_ProcInst.m_Process.m_FullName, i, false));

						if (proc != null)
						{
							Line line2 = proc.m_Lines.Find(iID);
							if (line2 != null)
							{
								Line lLine = m_ProcInst.m_Process.m_Lines.Find(line2.Name);
								m_Line = lLine;
								if (lLine == null)
									m_Line = line2;
								break;
							}
						}
					}
				}
			}

			int iASID = ar.GetInt32();
			m_StartActivityInstanceID = iASID;
			// The start activity instance is found by ID, and if found this instance is added to
			// its start line list so the link runs both ways.
			ActivityInstance StartActivityInstance = m_ProcInst.m_ActInsts.Find(iASID);
			m_StartActivityInstance = StartActivityInstance;
			if (StartActivityInstance != null)
			{
				StartActivityInstance.m_StartLineInsts.Add(this);
			}

			int iFAID = ar.GetInt32();
			m_FinishActivityInstanceID = iFAID;
			ActivityInstance FinishActivityInstance = m_ProcInst.m_ActInsts.Find(iFAID);
			m_FinishActivityInstance = FinishActivityInstance;
			if (FinishActivityInstance != null)
			{
				// The finish activity instance points back to this line instance.
				FinishActivityInstance.FinishLineInstance = this;
			}

			m_Result = (LineRuleResult)ar.GetByte();

			if (ar.Version >= 15)
			{
				m_MustSave = ar.GetBool();
			}

			if (ar.Version >= 31)
			{
				m_Archived = ar.GetBool();
			}

			// A freshly loaded instance counts as already serialized and unchanged.
			m_Serialized = true;
			m_Modified = false;
		}

		internal void SetStartActivityInstance(ActivityInstance val)
		{
			m_StartActivityInstance = val;
			// val must not be null, since its ID is read at once.
			m_StartActivityInstanceID = val.ID;
		}
		internal void SetFinishActivityInstance(ActivityInstance activityInstance, [MarshalAs(UnmanagedType.U1)] bool isModified)
		{
			m_FinishActivityInstance = activityInstance;
			m_FinishActivityInstanceID = activityInstance.ID;
			m_Modified = isModified;
		}
		internal void SetResult(LineRuleResult val)
		{
			m_Result = val;
			m_Modified = true;
		}

		#region Archiving
		/// <summary>
		/// Persisted only when the archive version is 31 or later; older archives leave it false.
		/// </summary>
		internal bool Archived
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_Archived;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_Archived = value;
			}
		}
		#endregion
		#endregion
	}

}
