/*
 * Keeps weekly and month/day working-hour calendars, and moves a date forward by whole working
 * days and then by working seconds; a static registry creates these calendars by integer id on
 * first use. Process links itself and its activities to registry calendars by id, compiles its
 * assembly on first request, and counts instance starts against a limit that resets each time
 * window. The escalation-instance collections keep one instance per id, write only the instances
 * that must keep state, and read them back in the same layout. OutcomeResults maps outcome names
 * to results and stores them as outcome ids, remapping ids on load when the process instance
 * supplies a map.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.ComponentModel;

/// <summary>
/// One calendar: seven weekday entries indexed like DayOfWeek, where GetWorkDay casts
/// date.DayOfWeek so 0 is Sunday, plus a list of exceptions keyed by month and day only, so an
/// exception recurs in every year.
/// </summary>
class WorkHours : IDisposable
{
	public WorkHours()
	{
		m_WeekDays = new ArrayList();
		m_ExcepDays = new ArrayList();

		// Every weekday starts with zeros, and GetWorkDay returns an entry only when its m_Working
		// is set.
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Sunday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Monday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Tuesday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Wednesday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Thursday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Friday
		m_WeekDays.Add(new WorkDay(0, 0, 0, 0, 0, 0)); // Saturday
	}

	/// <summary>
	/// day must be 0 to 6 or the ArrayList indexer throws ArgumentOutOfRangeException; the entry is
	/// updated in place with month 0, so the list always keeps seven entries.
	/// </summary>
	public void AddWeekDay(int day, int sh, int sm, int fh, int fm)
	{
		((WorkDay)m_WeekDays[day]).SetDay(0, day, sh, sm, fh, fm);
	}

	public void AddExcepDay(int month, int day, int sh, int sm, int fh, int fm)
	{
		// At most one exception per month/day pair: a repeated call overwrites the found entry
		// instead of appending a duplicate.
		WorkDay d = GetExcepDay(month, day);

		if (d == null)
		{
			m_ExcepDays.Add(new WorkDay(month, day, sh, sm, fh, fm));
		}
		else
		{
			d.SetDay(month, day, sh, sm, fh, fm);
		}
	}
	
	public WorkDay GetExcepDay(int month, int day)
	{
		int i;
		WorkDay wd;

		// Linear search that returns the first entry whose month and day match; the year plays no
		// part.
		for (i = 0; i < m_ExcepDays.Count; i++)
		{
			wd = (WorkDay)m_ExcepDays[i];

			if (wd.m_Month == month && wd.m_Day == day)
			{
				return wd;
			}
		}

		return null;
	}

	public WorkDay GetWeekDay(int day)
	{
		return (WorkDay)m_WeekDays[day];
	}

	public WorkDay GetWorkDay(DateTime date)
	{
		// An exception takes precedence over the weekday: a non-working exception returns null
		// even when that weekday is working, and the weekday list is read only when no exception
		// exists.
		WorkDay d = GetExcepDay(date.Month, date.Day);

		if (d != null)
		{
			if (d.m_Working)
			{
				return d;
			}

			return null;
		}

		int day = (int)date.DayOfWeek;

		d = (WorkDay)m_WeekDays[day];
		
		if (d.m_Working)
		{
			return d;
		}

		return null;
	}

	/// <summary>
	/// Returns h1:m1:s1 minus h2:m2:s2 in seconds, negative when the first time is earlier;
	/// WDDiff(17, 0, 0, 15, 30, 10) is ((2 * 60 - 30 + 0) * 60 - 10 + 0) = 5390, that is 1:29:50.
	/// Adding the result to a date moves its clock time to the first time.
	/// </summary>
	public int WDDiff(int h1 , int m1 , int s1 , int h2 , int m2 , int s2)
	{
		return (((h1 - h2) * 60 - m2 + m1) * 60 - s2 + s1);
	}

	/// <summary>
	/// Lands on a working day, clamps the time into that day's start and finish hours, spends what
	/// is left of that day, then spends whole days by each day's m_TotalSeconds until the remainder
	/// fits inside one day.
	/// </summary>
	public DateTime CalcDate(DateTime date, int days, int seconds)
	{
		WorkDay day = null;
		int totalSeconds;
		int diff;
		
		// With days > 0 the start date never counts; each later calendar day that GetWorkDay
		// accepts uses up one, and the clock time is kept. For days = 2 from a working Friday,
		// with Saturday and Sunday not working, the loop stops on Tuesday.
		if (days > 0)
		{
			/* since we use the working day object to determine what time we need
			 * to start from, we need to ensure that the day that we start processing 
			 * at is actually a working day so that our hour is correct */
			do
			{
				date = date.AddDays(1);
				day = GetWorkDay(date);
				if (day != null)
					days--;
			} while (days > 0);
		}
		else
		{
			// With days <= 0 a working start date is kept as it is; a non-working one moves to the
			// next working day and then to that day's start time.
			day = GetWorkDay(date);

			if (day == null)
			{
				while (day == null)
				{
					date = date.AddDays(1);
					day = GetWorkDay(date);
				}
			
				int CurrentHour = date.Hour;
				int CurrentMinute = date.Minute;
				int CurrentSecond = date.Second;
			
				date = date.AddSeconds(WDDiff(day.m_StartHour, day.m_StartMinute, 0, CurrentHour, CurrentMinute, CurrentSecond));
			}
		}
		
		
		// Determine which date/time to start calcualting with ..
		int nCurrentMinute = date.Minute;
		int nCurrentHour = date.Hour;
		
		// figure out which time we need to start with for our calculations
		// If the current time is before the workday start time,
		// move forward to the start time
		if (day.m_StartHour > nCurrentHour || 
			(day.m_StartHour == nCurrentHour && day.m_StartMinute > nCurrentMinute))
		{
			// Start minus current is positive here, so adding it sets the time to exactly the
			// start; 07:45:30 with start 09:00 adds 4470 seconds.
			int nCurrentSecond = date.Second;
			date = date.AddSeconds(WDDiff(day.m_StartHour, day.m_StartMinute, 0, nCurrentHour, nCurrentMinute, nCurrentSecond));
		}
		
		
		

// check on which day we need to use our from
		nCurrentMinute = date.Minute;
		nCurrentHour = date.Hour;
		int nFinishHour = day.m_FinishHour;
		
		// check if the finish hour is less then current hour or if the current hour is equal to finish hour and finish minutes are less then current
		if (nFinishHour < nCurrentHour || (nFinishHour == nCurrentHour && day.m_FinishMinute < nCurrentMinute))
		{
			// After the finish time nothing is left of this day, so move to the next working day's
			// start. AddDays keeps the clock time, so the hour and minute read above still
			// describe the date being moved.
			date = date.AddDays(1);
			day = GetWorkDay(date);

			while (day == null)
			{
				date = date.AddDays(1);
				day = GetWorkDay(date);
			}
			int nCurrentSecond = date.Second;
			date = date.AddSeconds(WDDiff(day.m_StartHour, day.m_StartMinute, 0, nCurrentHour, nCurrentMinute, nCurrentSecond));
		}

        int nLastSecond = date.Second;
        int nLastMinute = date.Minute;
        int nLastHour = date.Hour;
        // diff is the working time left today; 16:00:00 with finish 17:00 gives 3600.
        diff = WDDiff(day.m_FinishHour, day.m_FinishMinute, 0, nLastHour, nLastMinute, nLastSecond);

		// When the seconds do not fit into today, the remainder goes to the next calendar day.
		// With time 16:00, finish 17:00 and seconds 7200, diff 3600 leaves 3600 for the loop.
		if (diff <= seconds)
		{
			date = date.AddDays(1);
			seconds = seconds - diff;
		}
		else
		{
			date = date.AddSeconds(seconds);
			return date;
		}
		
		// start our timer
		do
		{
			// Each pass looks at one calendar day. A non-working day has totalSeconds 0, so it is
			// skipped without using any seconds.
			totalSeconds = 0;

			day = GetWorkDay(date);
			
			if (day != null)
			{
				totalSeconds = day.m_TotalSeconds;
			}

			// A day whose total fits inside the remainder is skipped whole. Otherwise the time is
			// reset to that day's start plus the remainder, and the subtraction below makes
			// seconds negative, which ends the loop. Continuing the example, a next day starting
			// 09:00 with m_TotalSeconds 28800 gives 10:00. A remainder exactly equal to a day's
			// total leaves seconds at 0, so the result is the next working day's start time.
			if (totalSeconds <= seconds)
			{
				date = date.AddDays(1);
			}
			else
			{
                int nCurrentOfficeHour = day.m_StartMinute;
                int nStartOfficeHour = day.m_StartHour;
                int nCurrentSecond = date.Second;
                int nDayMinute = date.Minute;
                int nDayHour = date.Hour;
                date = date.AddSeconds(WDDiff(nStartOfficeHour, nCurrentOfficeHour, 0, nDayHour, nDayMinute, nCurrentSecond) + seconds);
			}

			seconds = seconds - totalSeconds;
		}
		while (seconds >= 0);

		return date;
	}

	private void ReleaseAndSuppressFinalize()
	{
		ReleaseResources();
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Each stored WorkDay is cast to IDisposable and disposed, then both lists are set to null.
	/// After that every lookup, Add call and CalcDate throws NullReferenceException. A second
	/// release finds null lists and does nothing.
	/// </summary>
	private void ReleaseResources()
	{
		if (m_WeekDays != null)
		{
			for (int i = 0; i < m_WeekDays.Count; i++)
			{
				if (m_WeekDays[i] != null)
					((IDisposable)m_WeekDays[i]).Dispose();
			}
			m_WeekDays.Clear();
			if (m_WeekDays is IDisposable)
				((IDisposable)m_WeekDays).Dispose();
			m_WeekDays = null;
		}
		if (m_ExcepDays != null)
		{
			for (int i = 0; i < m_ExcepDays.Count; i++)
			{
				if (m_ExcepDays[i] != null)
					((IDisposable)m_ExcepDays[i]).Dispose();
			}
			m_ExcepDays.Clear();
			if (m_ExcepDays is IDisposable)
				((IDisposable)m_ExcepDays).Dispose();
			m_ExcepDays = null;
		}
	}

	public int m_ID;
	public ArrayList m_WeekDays;
	public ArrayList m_ExcepDays;
	#region IDisposable Implementation

	/// <summary>
	/// Both paths release the day lists; only the disposing path also suppresses finalization.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			ReleaseAndSuppressFinalize();
		}
		else
		{
			ReleaseResources();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	#endregion
}


/// <summary>
/// Process-wide calendars keyed by integer id. Init must run first, because m_Items starts null and
/// lock would throw ArgumentNullException. Calling Init again replaces the table and drops every
/// calendar.
/// </summary>
class K2WorkHours
{
	public static void Init()
	{
		m_Items = new Hashtable();
	}
	
	/// <summary>
	/// Hashtable returns null for a missing key, so an unknown id gives null rather than an
	/// exception; this read takes no lock.
	/// </summary>
	public static WorkHours get_Item(int wid)
	{
		return (WorkHours)m_Items[wid];
	}

	public static void AddWeekDay(int wid , int day , int sh , int sm , int fh , int fm)
	{
		// Lookup, creation and insertion share one lock, so two callers with the same new id
		// cannot both create a calendar, which would make Hashtable.Add throw on the duplicate
		// key.
		lock(m_Items)
		{
			WorkHours wh = (WorkHours)m_Items[wid];
			if (wh == null)
			{
				wh = new WorkHours();
				wh.m_ID = wid;
				m_Items.Add(wid, wh);
			}

			wh.AddWeekDay(day, sh, sm, fh, fm);
		}
	}

	public static void AddExcepDay(int wid, int month, int day, int sh, int sm, int fh, int fm)
	{
		lock(m_Items)
		{
			WorkHours wh = (WorkHours)m_Items[wid];

			if (wh == null)
			{
				wh = new WorkHours();
				wh.m_ID = wid;
				m_Items.Add(wid, wh);
			}

			// An exception day can create the calendar, whose weekdays then stay the zero entries
			// from the WorkHours constructor.
			wh.AddExcepDay(month, day, sh, sm, fh, fm);
		}
	}
	public static Hashtable m_Items = null;
}

namespace SourceCode.KO
{
	/// <summary>
	/// Definition data shared by its instances: settings, activities, lines, field definitions and
	/// escalations, with a lazily compiled assembly and the counters used by ExecThresholdRule.
	/// </summary>
	public class Process : MarshalByRefObject, IDisposable
	{
		public int ID { get { return m_ID; } }
        public int SetID { get { return m_ProcSetID; } }
		public string Description { get { return m_Description; } }
		public string Name { get { return m_Name; } }
		public string FullName { get { return m_FullName; } }
		public string MetaData { get { return m_MetaData; } }
		public int Priority { get { return m_Priority; } }
		public int ExpectedDuration { get { return m_ExpectedDuration; } }
		public Activities Activities { get { return m_Activities; } }
		public Lines Lines { get { return m_Lines; } }
		public XmlFieldDefinitions XmlFieldDefinitions { get { return m_XmlFieldDefs; } }
		public DataFieldDefinitions DataFieldDefinitions { get { return m_DataFieldDefs; } }
		public ProcSetThreshold ExecutionThreshold { get { return m_ExecutionThreshold; } }

		internal K2BaseCollection<ProcessEscalation> m_Escalations;
		internal DataFieldDefinitions m_DataFieldDefs;
		internal XmlFieldDefinitions m_XmlFieldDefs;
		internal StringTable m_StringTable;
        internal ProcSetThreshold m_ExecutionThreshold;

        // Process level settings
        internal int m_ID;
        internal int m_ProcSetID;
        internal string m_Description;
        internal string m_Name;
        internal string m_FullName;
        internal string m_MetaData;
        internal int m_Priority;
        internal int m_ExpectedDuration;
        internal Activities m_Activities;
        internal Lines m_Lines;
        internal int m_Version;
        internal int m_WorkID;
        internal int m_LogLevel;
        internal string m_Folder;
        internal string m_Root;
		internal Activity m_Start;
		internal Language m_Language;
        internal DateTime m_ChangeDate;

        internal WorkHours m_WorkHours;

		internal K2Comp m_Compile;

		internal Guid m_Excep;
		internal Guid m_StartRule;
		internal Guid m_FinishRule;

		internal Hashtable m_Assemblies;

        internal Dictionary<string, Layer> m_Layers;

		internal bool m_IsOldProcDef;

        internal int m_ProcInstThresholdCounter;
		internal DateTime m_ProcInstThresholdStartDate;

		/// <summary>
		/// When leases are off, null gives the remoted object an unlimited lifetime; otherwise the
		/// default lease applies. The other remoted classes below follow the same rule.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();
			else
				return null;
		}

        internal Process()
		{
			m_Activities = new Activities();
			m_Lines = new Lines();
			m_DataFieldDefs = new DataFieldDefinitions();
			m_XmlFieldDefs = new XmlFieldDefinitions();
			m_Escalations = new K2BaseCollection<ProcessEscalation>();
   
			m_Assemblies = new Hashtable();

			m_Compile = new K2Comp();

            // Layer names are matched ordinally and ignoring case.
            m_Layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);

		    m_IsOldProcDef = false;
			m_ProcInstThresholdCounter = 0;
			// DateTime.MinValue means no threshold window has opened yet; ExecThresholdRule opens
			// one on its first call.
			m_ProcInstThresholdStartDate = DateTime.MinValue;
		}

		/// <summary>
		/// Public implementation of Dispose pattern callable by consumers. 
		/// </summary>
        public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing"></param>
	    protected virtual void Dispose(bool disposing)
	    {
		    if (disposing)
		    {
                ReleaseAndSuppressFinalize();
		    }
		    else
		    {
			    ReleaseResources();
		    }
	    }

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of Disposing
		/// </summary>
        private void ReleaseResources()
		{
            // Owned collections are disposed. m_StringTable, m_Start, m_Compile and m_WorkHours
            // are only set to null. m_WorkHours is the object held by the static calendar
            // registry, so disposing it would empty that registry entry.
            if (m_Escalations != null)
            {
                m_Escalations.Dispose();
                m_Escalations = null;
            }

			if (m_DataFieldDefs != null)
			{
				m_DataFieldDefs.Dispose();
				m_DataFieldDefs = null;
			}
				
			if (m_XmlFieldDefs != null)
			{
				m_XmlFieldDefs.Dispose();
				m_XmlFieldDefs = null;
			}

			if (m_StringTable != null)
			{
				m_StringTable = null;
			}

			if (m_Activities != null)
			{
				m_Activities.Dispose();
				m_Activities = null;
			}
			
			if (m_Lines != null)
			{
				m_Lines.Dispose();
				m_Lines = null;
			}

			if (m_Start != null)
			{
				m_Start = null;
			}

			if (m_Assemblies != null)
			{
				m_Assemblies.Clear();
				m_Assemblies = null;
			}

			if (m_WorkHours != null)
			{
				m_WorkHours = null;
			}

			if (m_Compile != null)
			{
				m_Compile = null;
			}

            if (m_Layers != null)
            {
                m_Layers.Clear();
                if (m_Layers is IDisposable)
                    ((IDisposable)m_Layers).Dispose();
                m_Layers = null;
            }

			// Disconnect runs after the fields are cleared, on both dispose paths, and stops the
			// object from serving remote calls.
			RemotingServices.Disconnect(this);
		}

		/// <summary>
		/// Find an Event
		/// </summary>
        /// <param name="actName"></param>
        /// <param name="evName"></param>
		/// <returns></returns>
		internal Event FindEvent(string actName , string evName)
		{
			// Looks up the activity by name, then the event by name inside it; returns null when
			// either is missing.
			Activity act = m_Activities.Find(actName);

			if (act != null)
			{
				Event ev = act.m_Events.Find(evName);

				if (ev != null)
				{
					return ev;
				}
			}
		
			return null;
		}

		/// <summary>
		/// Find an Event
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		internal Event FindEvent(int id)
		{
			// Activities are scanned in collection order and the first event with the id wins.
			for (int i = 0; i < m_Activities.Count; i++)
			{
				Event ev = m_Activities[i].m_Events.Find(id);

				if (ev != null)
				{
					return ev;
				}
			}
		
			return null;
		}

		/// <summary>
		/// Find an Process Escalation from the process
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal ProcessEscalation FindEsc(string name)
		{
			int count = m_Escalations.Count;

			if (count == 0)
			{
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                ProcessEscalation escs = m_Escalations[i];
                // Null slots are skipped, and a name matches ignoring case under the current
                // culture.
                if (escs != null && escs.m_Name.Equals(name,StringComparison.CurrentCultureIgnoreCase))
                {
                    return escs;
                }
            }

			return null;
		}

		/// <summary>
		/// Same scan as the name overload, but matching m_ID; the first match wins.
		/// </summary>
		internal ProcessEscalation FindEsc(int id)
		{
            int count = m_Escalations.Count;

            if (count == 0)
            {
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                ProcessEscalation escs = m_Escalations[i];
                if (escs != null && escs.m_ID == id)
                {
                    return escs;
                }
            }

            return null;
		}

		/// <summary>
		/// Binds the process and each activity to registry calendars by work id, and id 0 means no
		/// calendar. An id not yet registered also gives null, so this must run after the calendars
		/// are loaded. Running it again picks up calendars added since.
		/// </summary>
		internal void LinkWorkHours()
		{
			int wid;

			if (m_WorkID != 0)
			{
				m_WorkHours = K2WorkHours.get_Item(m_WorkID);
			}
			else
			{
				m_WorkHours = null;
			}

			for (int i = 0; i < m_Activities.Count; i++)
			{
				wid = m_Activities[i].m_WorkID;

				if (wid != 0)
				{
					m_Activities[i].m_WorkHours = K2WorkHours.get_Item(wid);
				}
				else
				{
					m_Activities[i].m_WorkHours = null;
				}
			}
		}

		internal void AddAssembly(string fullname, Assembly ass)
		{
			// The first assembly stored under a name is kept; later calls with that name are
			// ignored.
			if (m_Assemblies.Contains(fullname) == false)
			{
				m_Assemblies.Add(fullname, ass);
			}
		}

		internal Assembly GetAssembly()
		{
			Assembly ass;

			// The lock on m_Compile makes concurrent callers wait for one compile. If Compile
			// leaves m_Assembly null, this call returns null and the next call compiles again.
			lock(m_Compile)
			{
				if (m_Compile.m_Assembly == null)
				{
					m_Compile.Compile();
				}

				ass = m_Compile.m_Assembly;
			}

			return ass;
		}

		/// <summary>
		/// Check so that the processes threshold has not exceeded
		/// </summary>
		/// <returns></returns>
		internal bool ExecThresholdRule()
		{
            // The window opens on the first call and lasts ProcInstCountDuration. Once now passes
            // its end, the counter restarts and a new window opens at the current time. Every call
            // counts, refused ones included, and a call is allowed while the count is at most
            // ProcInstCountLimit. With 1 hour and limit 3, calls at minutes 0, 10 and 20 are
            // allowed, minute 30 makes 4 and is refused, and minute 61 resets and is allowed.
            // m_ExecutionThreshold must be set first.
            bool allowed;
            DateTime now = DateTime.Now;
            DateTime nowDateTime = now;
            DateTime nowDateTimeV2;
            DateTime startDateV2;
            DateTime nowV2;

			if (m_ProcInstThresholdStartDate == DateTime.MinValue)
			{
				m_ProcInstThresholdStartDate = nowDateTime;
			}

            TimeSpan diff = m_ExecutionThreshold.ProcInstCountDuration;
            DateTime limitV2 = m_ProcInstThresholdStartDate.Add(diff);
            nowV2 = now;
            if (nowV2 > limitV2)
            {
                m_ProcInstThresholdCounter = 0;
                nowDateTimeV2 = DateTime.Now;
                startDateV2 = nowDateTimeV2;
                m_ProcInstThresholdStartDate = startDateV2;
            }
            m_ProcInstThresholdCounter = m_ProcInstThresholdCounter + 1; 
            
            
            if (m_ProcInstThresholdCounter > m_ExecutionThreshold.ProcInstCountLimit)
            {
                allowed = false;
            }
            else
            {
                allowed = true;
            }
            return allowed;
        }


    }

	/// <summary>
	/// Instances keyed by m_ID. The position indexer and enumeration follow the order of Dictionary
	/// values, which Dictionary does not specify.
	/// </summary>
	public class EscalationInstancesBase : MarshalByRefObject, System.Collections.IEnumerable, IDisposable
	{
		internal Dictionary<int, EscalationInstanceBase> m_Items = new Dictionary<int, EscalationInstanceBase>();

		public virtual IEnumerator GetEnumerator()
		{
			return m_Items.Values.GetEnumerator();
		}

		public EscalationInstanceBase this[int index]
		{
			get
			{
				if ((index < 0) || (index >= Count))
				{
                    throw new ArgumentOutOfRangeException("Index");
				}
				// Each access walks the enumerator index + 1 steps, so one read costs O(index) and
				// reading every position costs O(n²).
				IEnumerator e = GetEnumerator();
				try
				{
					if (!e.MoveNext())
						return null;
					for (int i = 0; i < index; ++i)
						if (!e.MoveNext())
							return null;
					return (EscalationInstanceBase) e.Current;
				}
				finally
				{
					if (e is IDisposable)
						((IDisposable)e).Dispose();
				}
			}
		}

		public int Count { get { return m_Items.Count; } }

		public override Object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();
			else
				return null;
		}

		internal EscalationInstancesBase()
		{
		}

		/// <summary>
		/// Public implementation of Dispose pattern callable by consumers. 
		/// </summary>
        public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing"></param>
	    protected virtual void Dispose(bool disposing)
	    {
		    if (disposing)
		    {
                ReleaseAndSuppressFinalize();
		    }
		    else
		    {
			    ReleaseResources();
		    }
	    }

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of disposing
		/// </summary>
        private void ReleaseResources()
		{
			if (m_Items != null)
			{
                // Values are disposed through IDisposable, then the dictionary is set to null, so
                // Count, Add and Find throw NullReferenceException afterwards.
                foreach (IDisposable i in m_Items.Values)
                {
                    if (i != null)
                        i.Dispose();
                }
                m_Items.Clear();
                if (m_Items is IDisposable)
                    ((IDisposable)m_Items).Dispose();
                m_Items = null;
			}

			RemotingServices.Disconnect(this);
		}

		internal void SetSaved()
		{
			if (m_Items.Count > 0)
			{
				IEnumerator e = GetEnumerator();
				try
				{
					// Forwards SetSaved to every held instance; an empty collection does nothing.
					while(e.MoveNext())
						((EscalationInstanceBase) e.Current).SetSaved();
				}
				finally
				{
					if (e is IDisposable)
						((IDisposable)e).Dispose();
				}
			}
		}
	
		/// <summary>
		/// Saves the EscalationInstances state in to the Stream
		/// </summary>
		/// <param name="archive"></param>
		internal void Save(SourceCode.Workflow.Runtime.ArchiveX archive)
		{
			// pos is read before the count is written, so it marks the count's slot. Instances
			// without MustKeepState are not written, and if any were skipped the slot is patched.
			// For three instances where one need not keep state, 3 is written, then two instances,
			// then the slot becomes 2, which is the count Load reads.
			int pos = archive.Position;
			int count = Count;

			archive.AddInt32(count);

			if (count > 0)
			{
				IEnumerator e = GetEnumerator();
				try
				{
					while (e.MoveNext())
					{
						EscalationInstanceBase escInst = (EscalationInstanceBase)e.Current;

						if (escInst.MustKeepState)
						{
							escInst.Save(archive);
						}
						else
						{
							count--;
						}
					}
				}
				finally
				{
					if (e is IDisposable)
						((IDisposable)e).Dispose();
				}

				if (count < Count)
				{
					archive.SetInt32(pos, count);
				}
			}
		}

		internal void Add(EscalationInstanceBase instance)
		{
            // When the id is absent the instance is stored. When the id already holds a non-null
            // instance, the new one is ignored, so the first instance per id wins. A null stored
            // under the id is replaced.
            EscalationInstanceBase existingInstance = null;
            if (m_Items.TryGetValue(instance.m_ID, out existingInstance))
            {
                if (existingInstance != null)
                    return;
            }
            else if (existingInstance != null)
            {
                m_Items.Add(instance.m_ID, instance);
                return;
            }

            m_Items[instance.m_ID] = instance;
		}

		internal EscalationInstanceBase Find(int id)
		{
            EscalationInstanceBase item;

			// An unknown id gives null instead of an exception.
			if (m_Items.TryGetValue(id, out item))
			{
                return item;
            }
            else
            {
                return null;
            }
		}
	}

	/// <summary>
	/// Adds the owning activity instance, which Load passes to each instance it builds. The typed
	/// indexer and Find cast the base results, so an item of another type throws
	/// InvalidCastException.
	/// </summary>
	internal class EscalationInstances : EscalationInstancesBase
	{
        public EscalationInstance this[int index]
		{
			get { return (EscalationInstance)base[index]; }
		}

		internal ActivityInstance m_ActInst;

		internal EscalationInstances(ActivityInstance actInst)
		{
			m_ActInst = actInst;
		}

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of disposing.
		/// </summary>
        private void ReleaseResources()
		{
			if (m_ActInst != null)
			{
				m_ActInst = null;
			}
		}
    
		/// <summary>
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
		{
            // Its own reference is dropped first. base.Dispose sits in finally, so item disposal
            // and the remoting disconnect run even if that step throws.
            if (disposing)
            {
                try
                {
                    ReleaseAndSuppressFinalize();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }


        /// <summary>
        /// Load the Proc EscalationInstances from archive stream
        /// </summary>
        /// <param name="archive"></param>
        internal void Load(SourceCode.Workflow.Runtime.ArchiveX archive)
        {
            ActivityEscalationInstance escInst;
            // The count read first covers every record Save wrote.
            int count = archive.GetInt32();

            // Current items are disposed and removed before reading, so a load replaces the
            // contents instead of merging.
            if (m_Items != null)
            {
                for (int i = 0; i < m_Items.Count; i++)
                {
                    IDisposable o = this[i];
                    if (o != null)
                        o.Dispose();
                }

                m_Items.Clear();
            }

            if (count > 0)
            {
                for (int i = count; i > 0; i--)
                {
                    escInst = new ActivityEscalationInstance(m_ActInst);

                    // Every record is read in full to keep the archive aligned. Only records with
                    // MustKeepState are added, under the first-per-id rule of Add.
                    escInst.Load(archive);

                    if (escInst.MustKeepState)
                    {
                        Add(escInst);
                    }
                }
            }
        }

        internal void Add(EscalationInstance instance)
        {
            base.Add(instance);
        }

        internal EscalationInstance Find(int id)
        {
            return (EscalationInstance)base.Find(id);
        }
    }

	/// <summary>
	/// Typed layer for ActivityEscalationInstance items with no state of its own, so its release
	/// step is empty and disposal passes on to the bases.
	/// </summary>
	internal class ActivityEscalationInstances : EscalationInstances
	{
        public ActivityEscalationInstance this[int index]
		{
			get { return (ActivityEscalationInstance)base[index]; }
		}

		internal ActivityEscalationInstances(ActivityInstance actInst) : base(actInst)
		{
		}

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of disposing.
		/// </summary>
		private void ReleaseResources()
		{
		}
    

		/// <summary>
		/// Method for dynamic dispatching of calls to appropriate Dispose method based on disposing variable.
		/// </summary>
		/// <param name="disposing">Whether or not Dispose() was called.</param>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{ 
					ReleaseAndSuppressFinalize();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{ 
					ReleaseResources();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		internal void Add(ActivityEscalationInstance instance)
		{
            base.Add(instance);
		}

		/// <summary>
		/// new hides the base Find, so a call through a base-typed reference returns the base type.
		/// </summary>
		internal new ActivityEscalationInstance Find(int id)
		{
            return (ActivityEscalationInstance)base.Find(id);
		}
    }

	/// <summary>
	/// Exposes the process and activity instances to a finish rule, with a result flag that starts
	/// true. StringTable reads through the process instance, so it throws NullReferenceException
	/// after disposal clears m_ProcInst.
	/// </summary>
	public class ActivityFinishRuleContext : MarshalByRefObject, IDisposable
	{
		private ProcessInstance m_ProcInst;
		
        private ActivityInstance m_ActInst;

        private bool m_FinishRule;

		public ProcessInstance ProcessInstance { get { return m_ProcInst; } }
		
        public ActivityInstance ActivityInstance { get { return m_ActInst; } }
		
        public StringTable StringTable { get { return m_ProcInst.m_Process.m_StringTable; } }
		
        public bool FinishRule { get { return m_FinishRule; } set { m_FinishRule = value; } }
		
        public override Object InitializeLifetimeService()
		{
			if (K2Server.m_MakeUseOfLeases == true)
				return base.InitializeLifetimeService();
			else
				return null;
		}

		internal ActivityFinishRuleContext(ActivityInstance actInst)
		{
			// actInst must not be null; its ProcessInstance is captured once here.
			m_ProcInst = actInst.ProcessInstance;
			
            m_ActInst = actInst;
			
            m_FinishRule = true;
		}

		/// <summary>
		/// Public implementation of Dispose pattern callable by consumers. 
		/// </summary>
        public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing"></param>
	    protected virtual void Dispose(bool disposing)
	    {
		    if (disposing)
		    {
                ReleaseAndSuppressFinalize();
		    }
		    else
		    {
			    ReleaseResources();
		    }
	    }

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of Disposing
		/// </summary>
        private void ReleaseResources()
		{
            if (m_ProcInst != null)
                m_ProcInst = null;
            if (m_ActInst != null)
                m_ActInst = null;

			RemotingServices.Disconnect(this);
		}
	}

	/// <summary>
	/// Contains the Activity Outcomes for an Activity
	/// </summary>
	public partial class OutcomeResults : MarshalByRefObject, System.Collections.Generic.IEnumerable<Outcome>, IDisposable
	{
        /// <summary>
        /// Holds results only for outcomes that were set or loaded, keyed by name ignoring case
        /// under the current culture; m_ActivityOutcomes decides which names are legal.
        /// </summary>
        internal Dictionary<string, OutcomeResult> m_Outcomes;
        internal Outcomes m_ActivityOutcomes = null;
		private ActivityInstance m_ActInst = null;

        private bool m_Modified = false;

		public OutcomeResult this[string outcomeName]
		{
            get
            {
                // A name the activity does not define throws; a defined outcome with no stored
                // result reads as (OutcomeResult)0.
                if (!m_ActivityOutcomes.Contains(outcomeName))
                    throw new Exception(string.Format(Global.m_RM.GetString("OutcomeNotFound"), outcomeName, m_ActInst.Activity.DisplayName));

                OutcomeResult outcome = OutcomeResult.Empty;

                int result;
                if (!m_Outcomes.TryGetValue(outcomeName, out outcome))
                    result = 0;
                else
                    result = (int)outcome;

                return (OutcomeResult)result;
            }
			internal set
			{
                // Same name check as the getter; writing a result leaves Modified unchanged.
                if (!m_ActivityOutcomes.Contains(outcomeName))
                    throw new Exception(string.Format(Global.m_RM.GetString("OutcomeNotFound"), outcomeName, m_ActInst.Activity.DisplayName));

                m_Outcomes[outcomeName] = value;
            }
		}
        
		internal bool Modified
		{
			get { return m_Modified; }
			set { m_Modified = value; }
		}

		internal OutcomeResults(ActivityInstance actInst)
		{
			if (actInst == null)
				throw new ArgumentNullException("actInst");

			m_ActInst = actInst;

			m_Outcomes = new Dictionary<string, OutcomeResult>(StringComparer.CurrentCultureIgnoreCase);
			
			// Without an activity, an empty Outcomes list is used, so every name fails the
			// definition check.
			if (actInst.Activity != null)
				m_ActivityOutcomes = actInst.Activity.Outcomes;
			else
				m_ActivityOutcomes = new Outcomes();
		}

		/// <summary>
		/// Public implementation of Dispose pattern callable by consumers. 
		/// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Protected implementation of Dispose pattern. 
		/// </summary>
		/// <param name="disposing"></param>
	    protected virtual void Dispose(bool disposing)
	    {
		    if (disposing)
		    {
                ReleaseAndSuppressFinalize();
		    }
		    else
		    {
			    ReleaseResources();
		    }
	    }

		private void ReleaseAndSuppressFinalize()
		{
			ReleaseResources();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Perform the task of disposing
		/// </summary>
        private void ReleaseResources()
		{
            // Only the definitions reference is dropped; after this the indexer and enumeration
            // throw NullReferenceException.
            m_ActivityOutcomes = null;
		}

		/// <summary>
		/// Writes what Load reads: the count, then each outcome's id and result.
		/// </summary>
		internal void Save(SourceCode.Workflow.Runtime.ArchiveX ar)
		{
			ar.AddInt32(m_Outcomes.Count);
			foreach (KeyValuePair<string, OutcomeResult> result in m_Outcomes)
			{
				// Each stored name is turned back into its id through the activity definition, so
				// the name must still be defined; the result is narrowed to a single byte.
				ar.AddInt32(m_ActivityOutcomes[result.Key].ID);
				ar.AddByte((byte)result.Value);
			}
			// Clearing Modified marks the remapped ids from Load as written.
			m_Modified = false;
		}

		/// <summary>
		/// Load the OutcomeResults from archive stream
		/// </summary>
		/// <param name="ar"></param>
		internal void Load(SourceCode.Workflow.Runtime.ArchiveX ar)
		{
            // The map comes from the owning process instance when there is one, and translates
            // stored outcome ids before they are looked up.
            Dictionary<int, int> limuidMap = null;

            ActivityInstance ai = m_ActInst;
            if (ai != null)
            {
                ProcessInstance pi = ai.m_ProcInst;
                if (pi != null)
                {
                    Dictionary<int, int> map = pi.m_LIMMap;
                    if (map != null)
                    {
                        limuidMap = map;
                    }
                }
            }

			int num = ar.GetInt32();

            int key;
			
			for (int i = 0; i < num; i++)
			{
                int newId = 0;
                key = ar.GetInt32();
                OutcomeResult value = (OutcomeResult)ar.GetByte();
                
                // A remapped id sets Modified, so the held ids differ from the stored ones until
                // the next Save; an id missing from the map is used as stored.
                if (limuidMap != null && limuidMap.TryGetValue(key, out newId))
                {
                    m_Modified = true;
                    key = newId;
                }

                // Loaded results are merged by name into the dictionary without clearing it. An id
                // that no outcome defines throws, which leaves the earlier records applied and the
                // archive only partly read.
                Outcome outcome = m_ActivityOutcomes.Find(key);
                if (outcome != null)
                    m_Outcomes[outcome.Name] = value;
                else
                {
                    throw new Exception(string.Format(Global.m_RM.GetString("OutcomeNotFound"), key, m_ActInst.Activity.DisplayName));
                }

			}
		}


        /// <summary>
        /// Enumerates the outcomes the activity defines; the indexer gives each one's result.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerator<Outcome> GetEnumerator()
        {
            return m_ActivityOutcomes.GetEnumerator();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        virtual internal IEnumerator EnumerableGetEnumerator()
        {
            // This calls the virtual GetEnumerator, so an override of it changes non-generic
            // enumeration as well.
            return GetEnumerator();
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {

            return EnumerableGetEnumerator();
        }

        #endregion
    }
}
