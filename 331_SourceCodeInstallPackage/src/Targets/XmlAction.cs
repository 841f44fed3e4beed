using SourceCode.Install.Logging;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Targets
{
  /// <summary>
  /// Defines which action need to taken on the xml target
  /// </summary>
  public enum XmlAction
  {
    /// <summary>
    /// Specifies that new nodes need to be created
    /// </summary>
    Create,

    /// <summary>
    /// Specifies that an existing node needs to be deleted
    /// </summary>
    Delete,

    /// <summary>
    /// Specifies that an existing node needs to be updated
    /// </summary>
    Update
  }
}
