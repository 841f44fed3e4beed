/*
 * Maps one authorized-domain entry to a string property; its required domain attribute is the
 * entry's key in the owning collection.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
  public class AuthorizedDomainConfigurationElement : ConfigurationElement
  {
    [ConfigurationProperty("domain", IsKey = true, IsRequired = true)]
    public string Domain
    {
      get
      {
        return (string)this["domain"];
      }
      set
      {
        this["domain"] = value;
      }
    }
  }
}
