/*
 * Lets start-rule code choose when an activity instance may start, storing the result in m_Date.
 * The SetStartRule overloads add an offset of days, hours, minutes and seconds to a base date,
 * either the one given or DateTime.Now. The activity's WorkHours are used when present; otherwise
 * a named availability zone is used through K2Server.m_AVZones, and otherwise the offset is added
 * plainly. The overload taking only a date stores it unchanged.
 */
using System;
using System.Runtime.Remoting;

namespace SourceCode.KO
{
	/// <summary>
	/// Summary description for StartRuleContext.
	/// </summary>
	public class StartRuleContext : MarshalByRefObject, IDisposable
	{
		#region DataMembers
		internal ProcessInstance m_ProcInst;
		internal ActivityInstance m_ActInst;
		internal DateTime m_Date;
		#endregion
		#region ReadOnly Properties
		public ProcessInstance ProcessInstance
		{
			get
			{
				return m_ProcInst;
			}
		}

		public ActivityInstance ActivityInstance
		{
			get
			{
				return m_ActInst;
			}
		}
		#endregion

		#region ReadOnly Properties
		public StringTable StringTable
		{
			get
			{
				return m_ProcInst.m_Process.m_StringTable;
			}
		}
		#endregion
		#region Methods
		public void SetStartRule(DateTime date, int Days, int Hours, int Minutes, int Seconds, String AvailabilityZone)
		{
			WorkHours wh = m_ActInst.m_Activity.m_WorkHours;
			if (wh != null)
			{
				// The time part reaches CalcDate as seconds: 1 hour 30 minutes 15 seconds gives
				// (60 + 30) * 60 + 15 = 5415 seconds, with days passed separately.
				DateTime dt = wh.CalcDate(date, Days, (Hours * 60 + Minutes) * 60 + Seconds);
				m_Date = dt;
			}
			else
			{
				TimeSpan ts = new TimeSpan(Days, Hours, Minutes, Seconds);
				DateTime dt = date.Add(ts);
				m_Date = dt;
			}

			if (wh != null)
			{
				DateTime dt = wh.CalcDate(date, Days, (Hours * 60 + Minutes) * 60 + Seconds);
				m_Date = dt;
			}
			else if (AvailabilityZone != null)
			{
				TimeSpan ts = new TimeSpan(Days, Hours, Minutes, Seconds);
				DateTime dt = K2Server.m_AVZones.ZoneCalculateEvent(AvailabilityZone, date, ts);
				m_Date = dt;
			}
			else
			{
				TimeSpan ts = new TimeSpan(Days, Hours, Minutes, Seconds);
				DateTime dt = date.Add(ts);
				m_Date = dt;
			}
		}
		public void SetStartRule(int Days, int Hours, int Minutes, int Seconds, String AvailabilityZone)
		{
			WorkHours wh = m_ActInst.m_Activity.m_WorkHours;
			if (wh != null)
			{
				// The base date is the local current time at the moment of the call.
				DateTime date = DateTime.Now;
				DateTime dt = wh.CalcDate(date, Days, (Hours * 60 + Minutes) * 60 + Seconds);
				m_Date = dt;
			}
			else if (AvailabilityZone != null)
			{
				TimeSpan ts = new TimeSpan(Days, Hours, Minutes, Seconds);
				DateTime date = DateTime.Now;
				DateTime dt = K2Server.m_AVZones.ZoneCalculateEvent(AvailabilityZone, date, ts);
				m_Date = dt;
			}
			else
			{
				TimeSpan ts = new TimeSpan(Days, Hours, Minutes, Seconds);
				DateTime date = DateTime.Now;
				DateTime dt = date.Add(ts);
				m_Date = dt;
			}
		}
		public void SetStartRule(DateTime date, int Days, int Hours, int Minutes, int Seconds)
		{
			SetStartRule(date, Days, Hours, Minutes, Seconds, null);
		}

		public void SetStartRule(int Days, int Hours, int Minutes, int Seconds)
		{
			SetStartRule(Days, Hours, Minutes, Seconds, null);
		}

		public void SetStartRule(DateTime date)
		{
			// The date is stored as given, with no work hours or zone applied.
			m_Date = date;
		}
		#endregion
		#region Remoting
		public override Object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == false)
				return null;
			return base.InitializeLifetimeService();
		}
		#endregion

		#region Construction/Destruction
		internal StartRuleContext(ProcessInstance ProcInst, ActivityInstance ActInst)
		{
			// m_Date keeps its default value until one of the SetStartRule overloads is called.
			m_ProcInst = ProcInst;
			m_ActInst = ActInst;
		}

		#region Dispose
		protected virtual void Dispose(bool bDisposing)
		{
			//Set large fields to null.
			DisposeData();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		internal void DisposeData()
		{
			if (m_ProcInst != null)
			{
				m_ProcInst = null;
			}
			if (m_ActInst != null)
			{
				m_ActInst = null;
			}
			RemotingServices.Disconnect(this);
		}
		#endregion

		#endregion
	}
}
