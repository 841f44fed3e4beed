/*
 * ProcSetThreshold holds process-set limits: a process-instance count allowed within a duration,
 * an activity-instance count allowed within a duration, and a flag marking server defaults.
 * Instances are read-only after the validating constructor. Save writes the limits to an ArchiveX
 * without the flag. Because the class is a MarshalByRefObject, disposing it disconnects it from
 * remoting. ServerSettingArray wraps name/value pairs as rows of the [Server].[ServerSettingType]
 * table type for passing to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

using SourceCode.Data;
using SourceCode.Workflow.Runtime;

namespace SourceCode.KO
{
  public class ProcSetThreshold: MarshalByRefObject, IProcSetThreshold, IDisposable
  {
    private int m_ProcInstCountLimit;
    private TimeSpan m_ProcInstCountDuration;
    private int m_ActInstCountLimit;
    private TimeSpan m_ActInstCountDuration;
    private bool m_ServerDefault;

    public virtual int ProcInstCountLimit
    {
      get { return m_ProcInstCountLimit; }
    }

    public virtual TimeSpan ProcInstCountDuration
    {
      get { return m_ProcInstCountDuration; }
    }

    public virtual int ActInstCountLimit
    {
      get { return m_ActInstCountLimit; }
    }

    public virtual TimeSpan ActInstCountDuration
    {
      get { return m_ActInstCountDuration; }
    }

    public virtual bool ServerDefault
    {
      get { return m_ServerDefault; }
    }

    internal ProcSetThreshold(int piCount, TimeSpan piTimespan, int aiCount, TimeSpan aiTimespan, bool serverDefault)
    {
      // Every count and duration must be strictly positive, so a zero limit or an empty window
      // cannot be represented.
      if (piCount <= 0) {
        throw new ArgumentOutOfRangeException("piCount");
      }
      if (piTimespan.Ticks <= 0) {
        throw new ArgumentOutOfRangeException("piTimespan");
      }
      if (aiCount <= 0) {
        throw new ArgumentOutOfRangeException("aiCount");
      }
      if (aiTimespan.Ticks <= 0) {
        throw new ArgumentOutOfRangeException("aiTimespan");
      }
      m_ProcInstCountLimit = piCount;
      m_ProcInstCountDuration = piTimespan;
      m_ActInstCountLimit = aiCount;
      m_ActInstCountDuration = aiTimespan;
      m_ServerDefault = serverDefault;
    }

    internal void Save(ArchiveX ar)
    {
      // The order is limit, ticks, limit, ticks, with Int32 counts and Int64 ticks; ServerDefault
      // is not written.
      ar.AddInt32(m_ProcInstCountLimit);
      ar.AddInt64(m_ProcInstCountDuration.Ticks);
      ar.AddInt32(m_ActInstCountLimit);
      ar.AddInt64(m_ActInstCountDuration.Ticks);
    }

    private void DisposeManaged()
    {
      DisconnectRemoting();
      GC.SuppressFinalize(this);
    }
  
    private void DisconnectRemoting()
    {
      RemotingServices.Disconnect(this);
    }

    /// <summary>
    /// Both branches disconnect the object from remoting; only the managed path also suppresses
    /// finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing) {
        DisposeManaged();
      }
      else {
        DisconnectRemoting();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  public class ServerSettingArray: DbArrayValue
  {
    private IEnumerable<KeyValuePair<string, string>> m_Values;

    /// <summary>
    /// The sequence is stored by reference, so it is enumerated only when rows are requested, and
    /// each enumeration reflects its contents at that moment.
    /// </summary>
    public ServerSettingArray(IEnumerable<KeyValuePair<string, string>> values)
    {
      if (values == null) {
        throw new ArgumentOutOfRangeException("values");
      }
      m_Values = values;
    }

    protected override string SubType
    {
      // This names the SQL table type the rows must match, and its columns line up with the Name
      // and Value columns of the representative table.
      get { return "[Server].[ServerSettingType]"; }
    }

    protected override System.Data.DataTable GetRepresentativeTable()
    {
      var t = new System.Data.DataTable();
      t.Columns.Add("Name", typeof(string));
      t.Columns.Add("Value", typeof(string));
      return t;
    }

    /// <summary>
    /// One row per setting, in the column order of the representative table.
    /// </summary>
    public override IEnumerator<object[]> GetEnumerator()
    {
      foreach (var value in m_Values)
        yield return new object[] { value.Key, value.Value };
    }
  }
}
