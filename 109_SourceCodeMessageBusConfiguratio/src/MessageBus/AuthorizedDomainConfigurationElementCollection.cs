/*
 * Holds the domain entries of SecurityConfigurationElement.AuthorizedDomains, building each child
 * empty and keying it by its domain string.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
  public class AuthorizedDomainConfigurationElementCollection : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new AuthorizedDomainConfigurationElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      // The cast relies on CreateNewElement, which creates only
      // AuthorizedDomainConfigurationElement children.
      return ((AuthorizedDomainConfigurationElement)element).Domain;
    }
  }
}
