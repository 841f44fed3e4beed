using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Resources;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Wrappers;
using SourceCode.Workflow.Client;
using HttpResponses = SourceCode.Web.Api.Workflow.Resources.HttpResponses;
using IConnection = SourceCode.Web.Api.Workflow.Interfaces.IConnection;
using IConnectionFactory = SourceCode.Web.Api.Workflow.Interfaces.IConnectionFactory;
using IServerItem = SourceCode.Web.Api.Workflow.Interfaces.IServerItem;
using IWorklist = SourceCode.Web.Api.Workflow.Interfaces.IWorklist;
using IWorklistItem = SourceCode.Web.Api.Workflow.Interfaces.IWorklistItem;
using WorklistCriteria = SourceCode.Workflow.Client.WorklistCriteria;

namespace SourceCode.Web.Api.Workflow.DataContext
{
  /// <summary>
  /// Wraps a workflow client connection per call: each public method opens one connection, hands
  /// the result to the caller's action inside the using block, and disposes it afterwards, so
  /// wrapped items must not be used after the action returns.
  /// </summary>
  public class WorkflowDataContext : K2DataContext, IWorkflowDataContext
  {
    private IConnectionFactory _clientFactory;

    private IConnectionFactory Client
    {
      get
      {
        // Falls back to a fresh factory when the field is null, which only happens if the internal
        // constructor was given null; the warning marks that path.
        if (_clientFactory == null)
        {
          DevLog.Warn("{0}.{1} is null; Getting actual {2}.", nameof(WorkflowDataContext), nameof(IConnectionFactory),
            nameof(WorkflowConnectionFactory));
          _clientFactory = new WorkflowConnectionFactory();
        }

        return _clientFactory;
      }
    }

    public WorkflowDataContext() : this(new WorkflowConnectionFactory())
    {
    }

    /// <summary>
    /// Lets a caller supply the factory; a null here is tolerated and replaced lazily by the Client
    /// property.
    /// </summary>
    internal WorkflowDataContext(IConnectionFactory connectionFactory)
    {
      _clientFactory = connectionFactory;
    }

    /// <summary>
    /// Sets the static ConnectAsAppPool flag to false only inside a web request; outside one the
    /// flag is left unchanged and only a warning is logged. Because the flag is static, it affects
    /// every connection opened afterwards in the process.
    /// </summary>
    private void AssertCurrentUser()
    {
      if (HttpContext.Current != null)
        ConnectionClass.ConnectAsAppPool = false;
      else
        DevLog.Warn("Cannot assert use of current user ({0}.{1}) because HttpContext is null.", nameof(WorkflowDataContext), nameof(AssertCurrentUser));
    }

    #region Helpers

    /// <summary>
    /// Acquires a workflow work list item for use, by user.
    /// </summary>
    /// <param name="serialNumber">Unique identifier of work list item.</param>
    /// <param name="actionContext">Code to execute using the data.</param>
    public void AccessWorklistItem(string serialNumber, Action<IWorklistItem> actionContext)
    {
      // The item is opened with openTask false, and a failed open still calls the action, with
      // null, so the action must handle a missing item.
      using (var client = GetWorkflowClientConnection())
      {
        TryOpenWorklistItem(serialNumber, out var wli, client);
        actionContext(wli);
      }
    }

    /// <summary>
    /// Gets the work list items that the current identity is assigned to.
    /// </summary>
    /// <param name="actionContext">The <see cref="IWorklist"/> items that calling user owns.</param>
    public void AccessWorklist(Action<IWorklist, string> actionContext)
    {
      // A null criteria makes TryGetWorklistItems open the worklist by platform rather than by
      // criteria.
      AccessWorklist((WorklistCriteria) null, (worklist, fqn) => { actionContext(worklist, fqn); });
    }

    /// <summary>
    /// Gets the work list items that the current identity is assigned to.
    /// </summary>
    /// <param name="worklistCriteria">The work list criteria used to filter the results of the collection.</param>
    /// <param name="actionContext">The <see cref="IWorklist"/> items that calling user owns.</param>
    public void AccessWorklist(WorklistCriteria worklistCriteria, Action<IWorklist, string> actionContext)
    {
      using (var client = GetWorkflowClientConnection())
      {
        TryGetWorklistItems(client, out var wrapped, worklistCriteria);
        // The action receives null for the worklist when opening failed or threw, and null for the
        // name when the connection or its user is missing.
        actionContext(wrapped, client?.User?.FQN);
      }
    }

    /// <summary>
    /// Gets the work list items that the current identity is assigned to.
    /// </summary>
    /// <param name="actionContext">The <see cref="IWorklist"/> items that calling user owns.</param>
    public void AccessWorklist(Action<IWorklist> actionContext)
    {
      AccessWorklist((worklist, fqn) => actionContext(worklist));
    }

    /// <summary>
    /// Gets the work list items that the current identity is assigned to.
    /// </summary>
    /// <param name="worklistCriteria">The work list criteria used to filter the results of the collection.</param>
    /// <param name="actionContext">The <see cref="IWorklist"/> items that calling user owns.</param>
    public void AccessWorklist(WorklistCriteria worklistCriteria, Action<IWorklist> actionContext)
    {
      AccessWorklist(worklistCriteria, (worklist, fqn) => actionContext(worklist));
    }

    #endregion // Helpers

    #region Workflow

    #region Data

    /// <summary>
    /// Retrieve processes on which the connection user holds the given rights.
    /// </summary>
    public void GetProcesses(ProcRights rights, Action<IEnumerable<IProcess>> actionContext)
    {
      using (var client = GetWorkflowClientConnection())
      {
        var processes = client.GetProcesses(rights);
        DevLog.WarnIfNull(processes, "Processes == null!");
        actionContext(processes);
      }
    }

    public void CreateProcessInstance(int id, Action<IProcessInstance> actionContext)
    {
      Requires.NotNull(actionContext, nameof(actionContext));

      using (var client = GetWorkflowClientConnection())
      {
        // Looks up the process by set ID among processes the user can both execute and view; when
        // no match is found the action is called with null and no instance is created.
        string processName = client
                            ?.GetProcesses(ProcRights.Start | ProcRights.View)
                            ?.FirstOrDefault(p => p.ProcSetID.Equals(id))
                            ?.FullName;

        var processInstance = processName != null
                                ? client.CreateProcessInstance(processName)
                                : null;

        actionContext(processInstance);
      }
    }

    public void StartProcessInstance(IProcessInstance processInstance, Action<IProcessInstance> actionContext)
    {
      // Defaults to a synchronous start.
      StartProcessInstance(processInstance, true, actionContext);
    }

    public void StartProcessInstance(IProcessInstance processInstance, bool sync, Action<IProcessInstance> actionContext)
    {
      using (var client = GetWorkflowClientConnection())
      {
        client.StartProcessInstance(processInstance, sync);
        actionContext(processInstance);
      }
    }

    #endregion // Data

    #region Meta-data

    /// <summary>
    /// Gets the item properties <see cref="KeyValuePair{TKey,TValue}"/> and parameters <see cref="KeyValuePair{TKey,TValue}"/> from a smart-object input properties object.
    /// </summary>
    /// <param name="smartObjectName">Name of the smart object.</param>
    /// <param name="methodName">Name of the method.</param>
    /// <returns>
    /// Returns the <see cref="KeyValuePair{TKey,TValue}"/>'s of <see cref="string"/> name's and <see cref="PropertyType"/> types of a smart-object input properties object.
    /// </returns>
    public List<KeyValuePair<string, PropertyType>> GetItemPropertiesAndParamsFromSmartObjectInputProperties(string smartObjectName, string methodName)
    {
      var method = GetSmartObject(smartObjectName)
                  ?.GetMethod(methodName);

      var inputs = method?.InputProperties
                         ?.Cast<SmartProperty>()
                         .Select(s => new KeyValuePair<string, PropertyType>(s.Name, s.Type))
                         .ToList();

      // With no method found this returns null; with a method but no parameters it returns only
      // the input properties.
      if (method == null || method.Parameters.Count == 0)
        return inputs;

      inputs = inputs ?? new List<KeyValuePair<string, PropertyType>>();

      var props = method.Parameters
                        ?.Cast<SmartParameter>()
                        .Select(p => new KeyValuePair<string, PropertyType>(p.Name, p.Type));

      // Union drops pairs whose name and type both match an input property, so a parameter sharing
      // a property's name and type appears once.
      return inputs.Union(props)
                   .ToList();
    }

    #endregion // Metadata

    #endregion // Workflow

    #region Event Bus

    public void OpenEventServer(string serialNumber, Action<IServerItem> actionContext)
    {
      using (var client = GetWorkflowClientConnection())
      {
        // A failed or throwing lookup passes null to the action.
        TryGetServerItem(client, serialNumber, out var serverItem);
        actionContext(serverItem);
      }
    }

    #endregion // Event Bus

    #region Management

    public IList<IWorkflowAttachment> GetProcessInstanceAttachemnts(int id, bool includeFile)
    {
      using (var client = GetWorkflowClientConnection())
      {
        try
        {
          // Any failure is logged and yields an empty list, so callers cannot tell an error from a
          // process with no attachments; the comment methods below behave the same way.
          return client.GetAttachments(id, includeFile)
                       .Select(a => new WorkflowAttachmentWrapper(a))
                       .ToList<IWorkflowAttachment>();
        }
        catch(Exception global)
        {
          DevLog.Warn(global, global.Message);
          return new List<IWorkflowAttachment>();
        }
      }
    }

    public IList<IWorkflowComment> GetProcessInstanceComments(int id)
    {
      using (var client = GetWorkflowClientConnection())
      {
        try
        {
          return client.GetComments(id)
                       .Select(c => new WorkflowCommentWrapper(c))
                       .ToList<IWorkflowComment>();
        }
        catch (Exception global)
        {
          DevLog.Warn(global, global.Message);
          return new List<IWorkflowComment>();
        }
      }
    }

    public IList<IWorkflowComment> GetProcessInstanceComments(string serialNumber)
    {
      using (var client = GetWorkflowClientConnection())
      {
        try
        {
          return client.GetComments(serialNumber)
                       .Select(c => new WorkflowCommentWrapper(c))
                       .ToList<IWorkflowComment>();
        }
        catch (Exception global)
        {
          DevLog.Warn(global, global.Message);
          return new List<IWorkflowComment>();
        }
      }
    }

    #endregion // Management

    #region Connections

    /// <summary>
    /// Opens the work list item.
    /// </summary>
    /// <param name="wfClient">The wf client.</param>
    /// <param name="serialNumber">The serial number.</param>
    /// <param name="worklistItem">The work list item.</param>
    /// <param name="openTask">if set to <c>true</c> [open task].</param>
    /// <returns>
    ///   <c>true</c> if opened; otherwise <c>false</c>.
    /// </returns>
    private bool TryOpenWorklistItem(IConnection wfClient, string serialNumber, out IWorklistItem worklistItem, bool openTask)
    {
      worklistItem = null;
      DevLog.Debug($"{nameof(WorkflowDataContext)}.{nameof(TryOpenWorklistItem)}('{serialNumber}' <out {nameof(worklistItem)}>, {nameof(openTask)}: {openTask})");
      DevLog.Debug($"{nameof(ConnectionClass.ConnectAsAppPool)}: [{ConnectionClass.ConnectAsAppPool}].");
      DevLog.Debug($"{nameof(Thread.CurrentPrincipal)}: '{Thread.CurrentPrincipal?.Identity?.Name}'.");

      try
      {
        DevLog.Debug($"<connection>.User: {wfClient?.User?.FQN}.");
        // The null-conditional call leaves the item null when no connection is given; exceptions
        // are logged and reported as false rather than rethrown.
        worklistItem = wfClient?.OpenWorklistItem(serialNumber, ApiConstants.WorklistPlatform, openTask);
      }
      catch(Exception global)
      {
        DevLog.Warn(global, "Failed to get WorklistItem.");
      }

      DevLog.Debug($"Returning [{worklistItem}] != null");
      return worklistItem != null;
    }

    /// <summary>
    /// Opens the work list item.
    /// </summary>
    /// <param name="serialNumber">The serial number.</param>
    /// <param name="worklistItem">The work list item.</param>
    /// <param name="connection"></param>
    /// <returns>
    ///   <c>true</c> if opened; otherwise <c>false</c>.
    /// </returns>
    protected virtual bool TryOpenWorklistItem(string serialNumber, out IWorklistItem worklistItem, IConnection connection)
    {
      return TryOpenWorklistItem(connection, serialNumber, out worklistItem, false);
    }

    /// <summary>
    /// Returns false, with serverItem null, both when the server returns nothing and when the call
    /// throws; the exception is only traced.
    /// </summary>
    internal virtual bool TryGetServerItem(IConnection cnn, string serialNumber, out IServerItem serverItem)
    {
      serverItem = null;

      try
      {
        serverItem = cnn.OpenServerItem(serialNumber);
        return serverItem != null;
      }
      catch (Exception e)
      {
        Trace.TraceError(e.ToString());
      }

      return false;
    }

    /// <summary>
    /// Gets the work list links that the current identity is assigned to.
    /// </summary>
    /// <param name="cnn"></param>
    /// <param name="worklist">The wrapped links.</param>
    /// <param name="worklistCriteria"></param>
    /// <returns><c>true</c> if any available; otherwise, <c>false</c>.</returns>
    internal virtual bool TryGetWorklistItems(IConnection cnn, out IWorklist worklist, WorklistCriteria worklistCriteria = null)
    {
      worklist = null;

      try
      {
        // Criteria, when given, replace the platform filter entirely.
        if (worklistCriteria != null)
          worklist = worklist = cnn.OpenWorklist(worklistCriteria);
        else
          worklist = cnn.OpenWorklist(ApiConstants.WorklistPlatform);

        return worklist != null;
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.ToString());
      }
      return false;
    }

    /// <summary>
    /// Applies the current-user setting before every connection is opened, so each call connects as
    /// the request's user whenever a request context exists.
    /// </summary>
    internal virtual IConnection GetWorkflowClientConnection()
    {
      AssertCurrentUser();

      try
      {
        return Client.GetConnection();
      }
      catch (ClientException e) when (e.Message.Contains(ExceptionMsg.ServerMsg_AudienceValidationFailed, true))
      {
        // Falls back to building the response directly if the helper returns null, so an
        // HttpResponseException is always thrown here.
        throw ErrorHelper.Unauthorized(HttpResponses.InvalidAuthConfiguration, e)
             ?? new HttpResponseException(ErrorHelper.CreateResponse(null, null, HttpResponses.InvalidAuthConfiguration, e));
      }
    }

    #endregion // Connections
  }
}
