/*
 * Carries the process instance ID, message type and data dictionary for a log call, and collects
 * the SqlCommand objects queued through Enqueue.
 */
using System.Collections.Generic;
using SourceCode.Workflow.LogExtensions;
using System.Data.SqlClient;

namespace SourceCode.Workflow.Runtime
{
  internal class LogServiceContext : IK2LogServiceContext
  {
    #region Fields
    protected int _procInstID;
    protected LogType _messageType;
    protected IDictionary<string, object> _data;
    protected List<SqlCommand> _commandList;
    #endregion
        
    #region Constructors
    public LogServiceContext(int procInstID, LogType messageType, IDictionary<string, object> data)
    {
      this.ProcInstID = procInstID;
      this.MessageType = messageType;
      this.Data = data;
      _commandList = new List<SqlCommand>();
    }

    /// <summary>
    /// Leaves ProcInstID at 0, MessageType at its default and Data null; only the command list is
    /// created.
    /// </summary>
    public LogServiceContext()
    {
      _commandList = new List<SqlCommand>();
    }
    #endregion

    #region Properties
    public virtual int ProcInstID
    {
      get { return _procInstID; }
      set { _procInstID = value; }
    }

    public virtual SourceCode.Workflow.LogExtensions.LogType MessageType
    {
      get { return _messageType; }
      set { _messageType = value; }
    }

    public virtual IDictionary<string, object> Data
    {
      get { return _data; }
      set { _data = value; }
    }

    /// <summary>
    /// Returns the same list Enqueue adds to, not a copy, so callers see every queued command and
    /// can change the list.
    /// </summary>
    public virtual List<SqlCommand> CommandList
    {
      get { return _commandList; }
    }
    #endregion

    /// <summary>
    /// Appends in call order; List.Add accepts null and duplicate commands.
    /// </summary>
    public virtual void Enqueue(SqlCommand command)
    {
      _commandList.Add(command);
    }
  }

}
