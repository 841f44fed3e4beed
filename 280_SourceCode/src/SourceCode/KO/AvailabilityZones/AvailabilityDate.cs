using System;

using SourceCode.Data;
using SourceCode.Logging;
using System.Runtime.Remoting;

namespace SourceCode.KO.AvailabilityZones
{
	#region Public Classes

	/// <summary>
	/// Describes a specific an Availability Date for an Availability Zone.
	/// A <see cref="AvailabilityDate"/> can be a specific date and time.
	/// If it is a non-work date, then the duration also controls a range in time.
	/// </summary>
	[System.Serializable()]
	public class AvailabilityDate:MarshalByRefObject, IDisposable
	{
	    #region Declarations

	    private DateTime m_WorkDate;
	    private string m_Description;
	    private bool m_IsNonWorkDate;
	    private TimeSpan m_Duration;

	    #endregion

	    #region Constructor

	    /// <summary>
	    /// Constructs a complete AvailabilityDate object.
	    /// </summary>
	    /// <param name="nonworkdate">Specifies a date with a non-zero time, suitable for describing a non-working day range.</param>
	    /// <param name="description">Describes the specific Availability Date.</param>
	    /// <param name="timeofday">The time of day that the Availability Date starts.</param>
	    /// <param name="duration">The length of time the Availability Date takes place.</param>
	    /// <param name="isnonworkdate">Is this a non-work date, or just an other occurance date.</param>
	    public AvailabilityDate(DateTime nonworkdate, string description, TimeSpan timeofday, TimeSpan duration, bool isnonworkdate)
	    {
	        // Keeps only the date of the first argument and the hours, minutes and seconds of
	        // timeofday, with milliseconds set to zero. A timeofday of one day or more loses its
	        // days; for example 1.02:30:00 becomes 02:30:00.
	        DateTime wrkdate = new DateTime(
	            nonworkdate.Year, nonworkdate.Month, nonworkdate.Day,
	            timeofday.Hours, timeofday.Minutes, timeofday.Seconds,
	            0);

	        m_WorkDate = wrkdate;
	        m_Description = description;
	        m_Duration = duration;
	        m_IsNonWorkDate = isnonworkdate;
	    }

	    /// <summary>
	    /// Constructs a AvailabilityDate for non-working day that last for the entire 24 hours of that day.
	    /// </summary>
	    /// <param name="nonworkdate">Specifies the non-working date.</param>
	    /// <param name="description">Describes the non-working date.</param>
	    public AvailabilityDate(DateTime nonworkdate, string description)
	    {
	        // A whole-day non-work date: midnight of the given date with a duration of exactly 24
	        // hours.
	        DateTime wrkdate = new DateTime(
	            nonworkdate.Year, nonworkdate.Month, nonworkdate.Day,
	            0, 0, 0,
	            0);
	        TimeSpan span = new TimeSpan(1, 0, 0, 0);

	        m_WorkDate = wrkdate;
	        m_Description = description;
	        m_Duration = span;
	        m_IsNonWorkDate = true;
	    }

	    /// <summary>
	    /// Constructs a AvailabilityDate for non-working day that last for the entire 24 hours of that day.
	    /// </summary>
	    /// <param name="nonworkdate">Specifies the non-working date.</param>
	    public AvailabilityDate(DateTime nonworkdate)
	    {
	        DateTime wrkdate = new DateTime(
	            nonworkdate.Year, nonworkdate.Month, nonworkdate.Day,
	            0, 0, 0,
	            0);
	        TimeSpan span = new TimeSpan(1, 0, 0, 0);

	        m_WorkDate = wrkdate;
	        // Uses an empty description rather than null, unlike the parameterless constructor,
	        // which leaves it null.
	        m_Description = string.Empty;
	        m_Duration = span;
	        m_IsNonWorkDate = true;
	    }

	    /// <summary>
	    /// Constructs an AvailabilityDate object with default values.
	    /// </summary>
	    public AvailabilityDate() { }
	    #endregion

	    private void DisposeManagedResources()
	    {
	        ReleaseResources();
	        GC.SuppressFinalize(this);
	    }

	    private void ReleaseResources()
	    {
	        // Disposing only disconnects from remoting; the instance keeps its values afterwards.
	        RemotingServices.Disconnect(this);
	    }

	    #region Public Properties

	    /// <summary>
	    /// The <see cref="DateTime"/> on which the AvailabilityDate starts.
	    /// </summary>
	    public DateTime WorkDate
	    {
	        get
	        {
	            return m_WorkDate;
	        }

	        set
	        {
	            m_WorkDate = value;
	        }
	    }

	    /// <summary>
	    /// User provided description for the AvailabilityDate.
	    /// </summary>
	    public string Description
	    {
	        get
	        {
	            return m_Description;
	        }

	        set
	        {
	            m_Description = value;
	        }
	    }

	    /// <summary>
	    /// Marks the time exception as a non-working day or just an other date.
	    /// </summary>
	    public bool IsNonWorkDate
	    {
	        get
	        {
	            return m_IsNonWorkDate;
	        }

	        set
	        {
	            m_IsNonWorkDate = value;
	        }
	    }

	    /// <summary>
	    /// Get or sets the time of day for when this availability date occurs.
	    /// </summary>
	    public TimeSpan TimeOfDay
	    {
	        get
	        {
	            return this.m_WorkDate.TimeOfDay;
	        }
	        set
	        {
	            // Rebuilds the date so that only the time part changes. Milliseconds and any days
	            // in the TimeSpan are dropped.
	            DateTime wrkdate = new DateTime(
	                m_WorkDate.Year, m_WorkDate.Month, m_WorkDate.Day,
	                value.Hours, value.Minutes, value.Seconds,
	                0);
	            m_WorkDate = wrkdate;
	        }
	    }

	    /// <summary>
	    /// The <see cref="TimeSpan"/> object that represents the duration for which the exception lasts.
	    /// </summary>
	    public TimeSpan Duration
	    {
	        get
	        {
	            return m_Duration;
	        }
	        set
	        {
	            m_Duration = value;
	        }
	    }
		
	    #endregion

		#region MarshalByRefObject Members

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

		#region IDisposable Members
		/// <summary>
		/// Disconnects this instance from remoting.
		/// </summary>
		/// <param name="disposing">Indicates whether this method is being called by a client (true) or during finalization (false).</param>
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

		/// <summary>
		/// A client calls this method to indicate that they are done using this object and thus this object can
		/// properly release its use of allocated memory.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}
	#endregion
}
