/*
 * Holds the messageBus/system settings: the server identity in Self, whether listeners run,
 * ambiguity handling, sentence parsing, server selection and the nested security element.
 * MessageBusConfigurationSectionGroup.System loads this section once, or falls back to a new
 * instance that uses every default. EnableListeners is the only getter that reads anything beyond
 * the section, because it lets a host server value replace the configured flag.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
  public class SystemConfigurationSection : ConfigurationSection
  {
    private string _selfOverride;

    [ConfigurationProperty("self")]
    public string Self
    {
      // A non-null value assigned through the setter takes precedence over the configured
      // attribute for the life of this object.
      get { return _selfOverride ?? (string)this["self"]; }
      set
      {
        try
        {
          if (!IsReadOnly())
          {
            this["self"] = value;
          }
        }
        catch
        {
          // IsReadOnly can throw Reflection based exceptions, in which case we can ignore them
        }
        // The value is stored even when the write was skipped or failed, so a later read still
        // returns it; assigning null makes Self fall back to the configured attribute.
        _selfOverride = value;
      }
    }

    /// <summary>
    /// Used to switch off listeners.
    /// </summary>
    [ConfigurationProperty("enableListeners", DefaultValue = true)]
    public bool EnableListeners
    {
      get
      {
        var enableListener = (bool)(this["enableListeners"] ?? true);

        string switchOffListeners =  null;
        if (HostServerContext.Current!= null)
        {
          var serviceMarshaling = ((IServiceProvider)HostServerContext.Current).GetService(typeof(IServiceMarshalling)) as IServiceMarshalling;
          if (serviceMarshaling != null)
          {
            switchOffListeners = serviceMarshaling.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphEnableListener]");
          }
        }

        if (!String.IsNullOrEmpty(switchOffListeners))
        {
          // A non-empty host value replaces the configured flag. bool.TryParse reads "true" or
          // "False" in any letter case, and it sets the result to false for any text it cannot
          // parse, such as "yes".
          bool.TryParse(switchOffListeners, out enableListener);
        }

        return enableListener;
      }
      set { this["enableListeners"] = value; }
    }

    [ConfigurationProperty("allowAmbiguity", IsRequired = false, DefaultValue = true)]
    public bool AllowAmbiguity
    {
      get { return (bool)(this["allowAmbiguity"] ?? true); }
      set { this["allowAmbiguity"] = value; }
    }

    [ConfigurationProperty("ambiguitySearchKeys", IsRequired = false, DefaultValue = "EMAIL")]
    public string AmbiguitySearchKeys
    {
      get { return (string)(this["ambiguitySearchKeys"] ?? "EMAIL"); }
      set { this["ambiguitySearchKeys"] = value; }
    }

    #region Imap Configuration

    [ConfigurationProperty("security")]
    public SecurityConfigurationElement Imap
    {
      get
      {
        if (this["security"] == null)
        {
          this["security"] = new SecurityConfigurationElement();
        }
        return (SecurityConfigurationElement)this["security"];
      }
      set { this["security"] = value; }
    }
    #endregion

    [ConfigurationProperty("sentenceParsing", DefaultValue = true)]
    public bool SentenceParsing
    {
      get { return (bool)(this["sentenceParsing"] ?? true); }
      set { this["sentenceParsing"] = value; }
    }

    [ConfigurationProperty("serverSelection", DefaultValue = ServerSelection.Automatic)]
    public ServerSelection ServerSelection
    {
      // This getter has no null fallback because the attribute's DefaultValue supplies Automatic
      // when the attribute is absent.
      get { return (ServerSelection)this["serverSelection"]; }
      set { this["serverSelection"] = value; }
    }
  }
}
