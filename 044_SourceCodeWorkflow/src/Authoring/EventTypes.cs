using System.Resources;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Values follow declaration order: Server 0, Client 1, IPC 2.
  /// </summary>
  public enum EventTypes
  {
    Server,
    Client,
    IPC,
    SubProcess,
    UserTask,
    Event,
    // Kinds of event other designers give: an outcome, a timeout, and one that runs when the item is created.
    Outcome,
    Timeout,
    OnCreation
  }
}
