/*
 * Distinguishes user identities from group identities, with fixed values zero and one.
 */
namespace SourceCode.Sync.Providers.SP.Entities
{
  enum DirectoryIdentityType
  {
    User = 0,
    Group = 1,
  }
}
