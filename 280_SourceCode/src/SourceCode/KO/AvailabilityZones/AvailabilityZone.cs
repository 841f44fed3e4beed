using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using SourceCode.Data;
using SourceCode.Logging;
using System.Runtime.Remoting;

namespace SourceCode.KO.AvailabilityZones
{
    /// <summary>
    /// An Object representing a particular Availability Zone, which includes
    /// settings for Working Hours of a typical day, as well as Working Dates
    /// which may be non-working days.
    /// </summary>
    [System.Serializable()]
    public class AvailabilityZone:MarshalByRefObject, IDisposable
    {
	    #region Declarations

	    private string m_ZoneName;
	    private string m_ZoneDescription;
	    /// <summary>
	    /// Held as a short, so the offset is a whole number with no fraction. The units are not
	    /// fixed by this class.
	    /// </summary>
	    private short m_ZoneGMTOffset;
	    /// <summary>
	    /// No setter in this class, so it stays false unless it is set from inside the class.
	    /// </summary>
	    private bool m_DefaultZone;

	    private List<AvailabilityHours> m_AvailabilityHoursList;
	    private List<AvailabilityDate> m_AvailabilityDateList;

	    #endregion

	    #region Constructor

	    /// <summary>
	    /// Constructs an AvailabilityZone object with empty hours and dates lists.
	    /// </summary>
	    public AvailabilityZone()
	    {
	        // Both lists are created at construction so callers can add to them without checking
	        // for null.
	        m_AvailabilityHoursList = new List<AvailabilityHours>();
	        m_AvailabilityDateList = new List<AvailabilityDate>();
	    }

	    #endregion

	    private void DisposeManagedResources()
	    {
	        ReleaseResources();
	        GC.SuppressFinalize(this);
	    }

	    private void ReleaseResources()
	    {
	        // Clears and nulls both lists. After disposal the list properties return null, so
	        // callers must not use them again.
	        if (m_AvailabilityHoursList != null)
	        {
	            // Clearing removes the items from the list but does not dispose them.
	            m_AvailabilityHoursList.Clear();
	            m_AvailabilityHoursList = null;
	        }
	        if (m_AvailabilityDateList != null)
	        {
	            m_AvailabilityDateList.Clear();
	            m_AvailabilityDateList = null;
	        }
	        RemotingServices.Disconnect(this);
	    }

	    #region Public Properties

	    /// <summary>
	    /// The Zone Name used to describe this Availability Zone.
	    /// </summary>
	    public string ZoneName
	    {
	        get
	        {
	            return m_ZoneName;
	        }
	        set
	        {
	            m_ZoneName = value;
	        }
	    }

	    /// <summary>
	    /// Holds a description for this Availability Zone.
	    /// </summary>
	    public string ZoneDescription
	    {
	        get
	        {
	            return this.m_ZoneDescription;
	        }
	        set
	        {
	            this.m_ZoneDescription = value;
	        }
	    }

	    /// <summary>
	    /// Sets the Offset from GMT (Greenwich Mean Time).
	    /// </summary>
	    public short ZoneGMTOffset
	    {
	        get
	        {
	            return this.m_ZoneGMTOffset;
	        }
	        set
	        {
	            this.m_ZoneGMTOffset = value;
	        }
	    }

	    /// <summary>
	    /// Indicates whether this zone is the default zone if a user does not match any known
	    /// availability zone.
	    /// </summary>
	    public bool DefaultZone
	    {
	        get { return m_DefaultZone; }
	    }

	    /// <summary>
	    /// Gets the list of <see cref="AvailabilityHours"/> objects that make up the working week.
	    /// </summary>
	    public List<AvailabilityHours> AvailabilityHoursList
	    {
	        // Returns the live list, so callers edit the zone's hours directly and no copy is
	        // made.
	        get { return m_AvailabilityHoursList; }
	    }

	    /// <summary>
	    /// Gets the list of <see cref="AvailabilityDate"/> objects describing specific Availability Dates.
	    /// </summary>
	    public List<AvailabilityDate> AvailabilityDateList
	    {
	        get { return m_AvailabilityDateList; }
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
		/// Releases the hours and dates lists and disconnects this instance from remoting.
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
}
