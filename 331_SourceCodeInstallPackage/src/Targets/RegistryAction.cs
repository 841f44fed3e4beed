using Microsoft.Win32;
using SourceCode.Install.Logging;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SourceCode.Install.Package.Targets
{
  /// <summary>
  /// Defines which type of registry action to perform
  /// </summary>
  public enum RegistryAction
  {
    /// <summary>
    /// Delete a registry node
    /// </summary>
    Delete,

    /// <summary>
    /// Update a registry node
    /// </summary>
    Update
  }
}
