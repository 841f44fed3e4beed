/*
 * Destination kinds with fixed numbers, User = 0 through None = 4.
 */
using System.Collections.Generic;
using System.Resources;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
  public enum DestinationTypes
  {
    User = 0,
    Group = 1,
    Queue = 2,
    Role = 3,
    None = 4
  }
}
