using System.Security.Cryptography;

namespace SourceCode.Sync.Providers.SP.Entities
{
  /// <summary>
  /// we emulate the SPChangeType which only has objects that are user level accessible
  /// </summary>
  enum ChangeLogEvent
  {
    /// <summary>
    /// Values are set explicitly so reordering members never changes their numbers.
    /// </summary>
    Changed = 0,
    Deleted = 1,
    MemberChanged = 2,
    AllChanged = 3
  }
}
