/*
 * Bundles the role provider resolved for the label with the user and group property-name
 * dictionaries, so LegacyProvider passes one object to its queries; values are set only by the
 * constructor.
 */
namespace SourceCode.Sync.Providers.Legacy
{
  using System.Collections.Generic;
  using SourceCode.Hosting.Server.Interfaces;

  internal sealed class RoleProviderContext
  {
    public RoleProviderContext(IRoleProvider provider, Dictionary<string, object> userProperties, Dictionary<string, object> groupProperties)
    {
      this.Provider = provider;
      this.UserProperties = userProperties;
      this.GroupProperties = groupProperties;
    }

    public IRoleProvider Provider { get; private set; }

    public Dictionary<string, object> UserProperties { get; private set; }

    public Dictionary<string, object> GroupProperties { get; private set; }
  }
}
