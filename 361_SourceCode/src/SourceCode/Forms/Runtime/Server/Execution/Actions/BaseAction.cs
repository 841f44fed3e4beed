using Newtonsoft.Json;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System;
using System.Xml.Serialization;
using SourceCode.Forms.Runtime.Server.Execution.Engines;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
  using Results = SourceCode.Forms.Runtime.Server.Execution.Results;

  /// <summary>
  /// Represents an action that is executed server side that does not result in a client side view switch.
  /// </summary>
  internal abstract class BaseAction
  {
    internal Model.ActionModel Action { get; private set; }

    internal ServerEventRuntime ExecutionContext { get; private set; }

    internal ServerData ExecutionData { get; private set; }

    /// <summary>
    /// Must be called before Execute, because every property is only set here.
    /// </summary>
    internal void Initialize(ActionModel actionModel, ServerData serverData, ServerEventRuntime executionContext)
    {
      this.Action = actionModel;
      this.ExecutionContext = executionContext;
      this.ExecutionData = serverData;
    }

    /// <summary>
    /// Override to manage the execution of the action, constituting a result back to the execution logic. 
    /// </summary>
    /// <returns>A result representing what should happen after the action is executed.</returns>
    internal abstract Results.BaseResult Execute();
  }
}
