/*
 * Exposes four message settings under the messageBus/messages section, each a
 * MessageConfigurationElement read from a child element named help, unhandledError, error or
 * replyFormat. MessageBusConfigurationSectionGroup.Messages loads this section, or builds an empty
 * one when the configuration has none. Every getter follows one pattern: if the indexer holds no
 * element, it stores a new one that is enabled and has no keyword or filename. Callers therefore
 * never receive null, and later reads return that same instance.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
  public class MessagesConfigurationSection : ConfigurationSection
  {
    [ConfigurationProperty("help", IsRequired = false)]
    public MessageConfigurationElement Help
    {
      get
      {
        if (this["help"] == null)
        {
          this["help"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["help"];
      }
      set { this["help"] = value; }
    }

    [ConfigurationProperty("unhandledError", IsRequired = false)]
    public MessageConfigurationElement Unhandled
    {
      get
      {
        if (this["unhandledError"] == null)
        {
          this["unhandledError"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["unhandledError"];
      }
      set { this["unhandledError"] = value; }
    }

    [ConfigurationProperty("error", IsRequired = false)]
    public MessageConfigurationElement Error
    {
      get
      {
        if (this["error"] == null)
        {
          this["error"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["error"];
      }
      set { this["error"] = value; }
    }

    [ConfigurationProperty("replyFormat", IsRequired = false)]
    public MessageConfigurationElement ReplyFormat
    {
      get
      {
        if (this["replyFormat"] == null)
        {
          this["replyFormat"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["replyFormat"];
      }
      set { this["replyFormat"] = value; }
    }
  }
}
