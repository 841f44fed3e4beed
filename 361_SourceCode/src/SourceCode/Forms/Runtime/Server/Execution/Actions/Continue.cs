using Newtonsoft.Json;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
  using Results = SourceCode.Forms.Runtime.Server.Execution.Results;

  /// <summary>
  /// Represents an action that should discontinue the execution flow and continue on the client.
  /// </summary>
  internal class Continue : BaseAction
  {
    /// <summary>
    /// Ends server-side execution and hands the flow back to the client, with no data changes.
    /// </summary>
    internal override Results.BaseResult Execute()
    {
      return new Results.Continue();
    }
  }
}
