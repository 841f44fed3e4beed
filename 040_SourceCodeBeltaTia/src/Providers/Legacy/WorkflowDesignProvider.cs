namespace SourceCode.BeltaTia.Providers.Legacy
{
  using System;
  using System.Collections.Generic;
  using Newtonsoft.Json.Linq;
  using SourceCode.Designer.Client;
  using SourceCode.WebDesigner.Interfaces.Providers;
  using SourceCode.WebDesigner.Interfaces.SignalR;

  /// <summary>
  /// CALRELIO workflow design provider.
  /// </summary>
  public class WorkflowDesignProvider : IWorkflowDesignProvider
  {
    /// <summary>
    /// This provider owns the client. Disposing the provider disposes the client, so a client
    /// instance should not be shared with anything that outlives the provider.
    /// </summary>
    private readonly IDesignerClient designerClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowDesignProvider"/> class.
    /// </summary>
    /// <param name="designerClient">The designer client.</param>
    public WorkflowDesignProvider(IDesignerClient designerClient) => this.designerClient = designerClient;

    /// <summary>
    /// Append Object
    /// </summary>
    /// <param name="sessionId"> callers ID </param>
    /// <param name="objects"> an array of JSON objects </param>
    public void AddObject(Guid sessionId, params JObject[] objects) => throw new NotImplementedException();

    /// <summary>
    /// Append Object
    /// </summary>
    /// <param name="sessionId"> callers ID </param>
    /// <param name="objects"> an array of JSON objects </param>
    public void AddObject(Guid sessionId, IEnumerable<JObject> objects) => throw new NotImplementedException();

    /// <summary>
    /// Check if user has executed any instructions
    /// </summary>
    /// <param name="sessionID"> callers ID </param>
    /// <param name="hashes"> an array of hashes </param>
    /// <returns> true or false if user executed instructions </returns>
    public IEnumerable<byte[]> CheckExecutedInstructions(Guid sessionID, IEnumerable<byte[]> hashes) => throw new NotImplementedException();

    /// <summary>
    /// Delete Object
    /// </summary>
    /// <param name="rootObject">Root Object of the project to delete</param>
    public void DeleteRootObject(IRootObject rootObject) => throw new NotImplementedException();

    /// <summary>
    /// Delete Session
    /// </summary>
    /// <param name="sessionId"> the session identifier </param>
    public void DeleteSession(Guid sessionId) => throw new NotImplementedException();

    /// <summary>
    /// Dispose object.
    /// </summary>
    public void Dispose()
    {
      // The call goes through the virtual overload so a subclass can release its own resources and
      // then call the base. The designer client is released in that overload, and a null client is
      // skipped.
      this.Dispose(true);
      // This class declares no finalizer. No guard flag is kept, so a second Dispose call reaches
      // the client's Dispose again.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose object.
    /// </summary>
    /// <param name="disposing">The disposing.</param>
    protected virtual void Dispose(bool disposing) => this.designerClient?.Dispose();

    /// <summary>
    /// Executes the QP to get object.
    /// </summary>
    /// <param name="qp">The qp.</param>
    /// <returns>An enumerable of <see cref="JObject"/>.</returns>
    public IEnumerable<JObject> ExecuteGetObjectByQP(string qp) => throw new NotImplementedException();

    /// <summary>
    /// fetch all objects using session id provided
    /// </summary>
    /// <param name="sessionId"> caller ID </param>
    /// <returns> an array of JSON objects </returns>
    public IEnumerable<KeyValuePair<Guid, JObject>> FetchObjects(Guid sessionId) => throw new NotImplementedException();

    /// <summary>
    /// Gets the client identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>A Guid or null.</returns>
    public Guid? GetClientIdentifier(int id) => throw new NotImplementedException();

    /// <summary>
    /// fetch all processes that have processIds provided by the process designer but doesn't exist server side
    /// </summary>
    /// <param name="processIds">process Ids</param>
    /// <returns>An array of processIds</returns>
    public IEnumerable<Guid> GetDeletedProcesses(IEnumerable<Guid> processIds) => throw new NotImplementedException();

    /// <summary>
    /// Get Session ID for a specific project
    /// </summary>
    /// <param name="projectId">caller ID </param>
    /// <returns> session ID </returns>
    public Guid GetSessionIdForProject(int projectId) => throw new NotImplementedException();

    /// <summary>
    /// Saves the client identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="clientIdentifier">The client identifier.</param>
    /// <param name="userName">Name of the user.</param>
    public void SaveClientIdentifier(int id, Guid clientIdentifier, string userName) => throw new NotImplementedException();

    /// <summary>
    /// Update Object
    /// </summary>
    /// <param name="objects">Objects to replace the old ones</param>
    public void UpdateObject(params JObject[] objects) => throw new NotImplementedException();

    /// <summary>
    /// Update Object
    /// </summary>
    /// <param name="objects">Objects to replace the old ones</param>
    public void UpdateObject(IEnumerable<JObject> objects) => throw new NotImplementedException();
  }
}
