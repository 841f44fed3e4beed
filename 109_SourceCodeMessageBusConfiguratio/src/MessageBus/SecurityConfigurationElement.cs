/*
 * Holds the spam security setting and the authorized domain list for a security element, and turns
 * the textual setting into a number through SpamSecurityLevel.
 */
using System;
using System.Xml;
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
  public class SecurityConfigurationElement : ConfigurationElement
  {
    [ConfigurationProperty("spamSecurity", IsRequired = false)]
    public string SpamSecurity
    {
      get
      {
        string value = (string)this["spamSecurity"];
        // A missing or empty attribute falls back to INTERNALMAIL, so SpamSecurityLevel never sees
        // null.
        if (string.IsNullOrEmpty(value))
        {
          return "INTERNALMAIL";
        }
        return value;
      }
      set
      {
        this["spamSecurity"] = value;
      }
    }

    [ConfigurationProperty("authorizedDomains", IsRequired = false)]
    public AuthorizedDomainConfigurationElementCollection AuthorizedDomains
    {
      get
      {
        if (this["authorizedDomains"] == null)
        {
          this["authorizedDomains"] = new AuthorizedDomainConfigurationElementCollection();
        }
        return (AuthorizedDomainConfigurationElementCollection)this["authorizedDomains"];
      }
      set
      {
        this["authorizedDomains"] = value;
      }
    }

    public int SpamSecurityLevel
    {
      get
      {
        string level = SpamSecurity;
        // Names match without regard to case: "low" or "Low" gives 1, and OFF gives
        // Int32.MinValue.
        switch (level.ToUpperInvariant())
        {
          case "INTERNALMAIL":
            return -1;
          case "HIGH":
            return 0;
          case "LOW":
            return 1;
          case "OFF":
            return Int32.MinValue;
          default:
            // Any other text must be an integer in XML form, so "5" gives 5; text that is not an
            // integer makes XmlConvert throw FormatException.
            return XmlConvert.ToInt32(level);
        }
      }
    }
  }
}
