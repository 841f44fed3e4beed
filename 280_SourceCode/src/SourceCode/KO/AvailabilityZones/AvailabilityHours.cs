using System;

using SourceCode.Data;
using SourceCode.Logging;
using System.Runtime.Remoting;

namespace SourceCode.KO.AvailabilityZones
{
	#region Public Classes

	#region SourceCode.KO.AvailabilityZones.AvailabilityHours

	/// <summary>
	/// An Object representing an Availability Hours of a working week.
	/// </summary>
	[System.Serializable()]
	public class AvailabilityHours:MarshalByRefObject, IDisposable
	{
	    #region Declarations

	    /// <summary>
	    /// The time of day and the duration are kept as given, with no checks on range, so a start
	    /// plus duration may run past midnight.
	    /// </summary>
	    private DayOfWeek m_WorkDay;
	    private TimeSpan m_TimeOfDay;
	    private TimeSpan m_Duration;

	    #endregion

	    #region Constructor

	    /// <summary>
	    /// Constructs a complete AvaliabilityHours object.
	    /// </summary>
	    /// <param name="workday">The <see cref="DayOfWeek"/> object representing this working day.</param>
	    /// <param name="timeofday">The <see cref="TimeSpan"/> object representing the time of day that the working day begins.</param>
	    /// <param name="duration">The <see cref="TimeSpan"/> object representing the length of time the working day is.</param>
	    public AvailabilityHours(DayOfWeek workday, TimeSpan timeofday, TimeSpan duration)
	    {
	        m_WorkDay = workday;
	        m_TimeOfDay = timeofday;
	        m_Duration = duration;
	    }

	    /// <summary>
	    /// Constructs an AvailabilityHours object with default values.
	    /// </summary>
	    public AvailabilityHours() { }

	    #endregion

	    private void DisposeManagedResources()
	    {
	        ReleaseResources();
	        GC.SuppressFinalize(this);
	    }

	    private void ReleaseResources()
	    {
	        // Disposing only disconnects from remoting; the field values stay.
	        RemotingServices.Disconnect(this);
	    }

	    #region Public Properties

	    /// <summary>
	    /// The <see cref="DayOfWeek"/> object representing this working day.
	    /// </summary>
	    public DayOfWeek WorkDay
	    {
	        get
	        {
	            return m_WorkDay;
	        }
	        set
	        {
	            m_WorkDay = value;
	        }
	    }

	    /// <summary>
	    /// The <see cref="TimeSpan"/> object representing the time of day that the working day begins.
	    /// </summary>
	    public TimeSpan TimeOfDay
	    {
	        get
	        {
	            return m_TimeOfDay;
	        }
	        set
	        {
	            m_TimeOfDay = value;
	        }
	    }

	    /// <summary>
	    /// The <see cref="TimeSpan"/> object representing the length of time the working day is.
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

	#endregion

}
