/*
 * Holds the message settings under messageBus/smartActions/messages. There are fourteen
 * properties, each a MessageConfigurationElement read from a child element named in camel case
 * after the property, except Unhandled, which maps to unhandledError.
 * SmartActionsConfigurationSectionGroup.Messages loads this section, or builds an empty one when
 * the configuration lacks it. Every getter follows one pattern: when the indexer holds nothing, it
 * stores and returns a new enabled element with no keyword or filename. Callers therefore never
 * get null, and repeated reads see the same object. This is a separate type from the MessageBus
 * namespace section of the same name, although both use help, unhandledError and error.
 */
using System;
using System.Configuration;

namespace SourceCode.MessageBus.Configuration.SmartActions
{
  public class MessagesConfigurationSection : ConfigurationSection
  {
    /// <summary>
    /// This entry is configured apart from the Help of the messageBus/messages section, so the two
    /// help entries can name different files and keywords.
    /// </summary>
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

    [ConfigurationProperty("actions", IsRequired = false)]
    public MessageConfigurationElement Actions
    {
      get
      {
        // On the first null read, the new element is written back through the indexer, so a later
        // read returns the same object and changes made to it stay on this section.
        if (this["actions"] == null)
        {
          this["actions"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["actions"];
      }
      set { this["actions"] = value; }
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

    /// <summary>
    /// A missing actionExecuted element produces a fresh enabled element whose Filename is null, so
    /// GetText would look for a file named only by its extension.
    /// </summary>
    [ConfigurationProperty("actionExecuted", IsRequired = false)]
    public MessageConfigurationElement ActionExecuted
    {
      get
      {
        if (this["actionExecuted"] == null)
        {
          this["actionExecuted"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["actionExecuted"];
      }
      set
      {
        this["actionExecuted"] = value;
      }
    }

    /// <summary>
    /// ItemNotFound, like every entry here, is enabled by the MessageConfigurationElement
    /// constructor even when its element is absent from the file.
    /// </summary>
    [ConfigurationProperty("itemNotFound", IsRequired = false)]
    public MessageConfigurationElement ItemNotFound
    {
      get
      {
        if (this["itemNotFound"] == null)
        {
          this["itemNotFound"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["itemNotFound"];
      }
      set
      {
        this["itemNotFound"] = value;
      }
    }

    [ConfigurationProperty("sleep", IsRequired = false)]
    public MessageConfigurationElement Sleep
    {
      get
      {
        if (this["sleep"] == null)
        {
          this["sleep"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["sleep"];
      }
      set
      {
        this["sleep"] = value;
      }
    }

    /// <summary>
    /// Redirect and RedirectError are independent elements, so disabling or renaming one leaves the
    /// other untouched; Delegate and Sleep pair with their error entries in the same way.
    /// </summary>
    [ConfigurationProperty("redirect", IsRequired = false)]
    public MessageConfigurationElement Redirect
    {
      get
      {
        if (this["redirect"] == null)
        {
          this["redirect"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["redirect"];
      }
      set
      {
        this["redirect"] = value;
      }
    }

    [ConfigurationProperty("delegate", IsRequired = false)]
    public MessageConfigurationElement Delegate
    {
      get
      {
        if (this["delegate"] == null)
        {
          this["delegate"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["delegate"];
      }
      set
      {
        this["delegate"] = value;
      }
    }

    [ConfigurationProperty("redirectError", IsRequired = false)]
    public MessageConfigurationElement RedirectError
    {
      get
      {
        if (this["redirectError"] == null)
        {
          this["redirectError"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["redirectError"];
      }
      set
      {
        this["redirectError"] = value;
      }
    }

    [ConfigurationProperty("delegateError", IsRequired = false)]
    public MessageConfigurationElement DelegateError
    {
      get
      {
        if (this["delegateError"] == null)
        {
          this["delegateError"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["delegateError"];
      }
      set
      {
        this["delegateError"] = value;
      }
    }

    [ConfigurationProperty("sleepError", IsRequired = false)]
    public MessageConfigurationElement SleepError
    {
      get
      {
        if (this["sleepError"] == null)
        {
          this["sleepError"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["sleepError"];
      }
      set
      {
        this["sleepError"] = value;
      }
    }

    /// <summary>
    /// StandardActions and StandardActionsWithDescriptions each carry their own filename, so
    /// GetText reads a separate template file for each.
    /// </summary>
    [ConfigurationProperty("standardActions", IsRequired = false)]
    public MessageConfigurationElement StandardActions
    {
      get
      {
        if (this["standardActions"] == null)
        {
          this["standardActions"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["standardActions"];
      }
      set
      {
        this["standardActions"] = value;
      }
    }

    /// <summary>
    /// This XML name must match the attribute argument exactly, because configuration element names
    /// are case-sensitive.
    /// </summary>
    [ConfigurationProperty("standardActionsWithDescriptions", IsRequired = false)]
    public MessageConfigurationElement StandardActionsWithDescriptions
    {
      get
      {
        if (this["standardActionsWithDescriptions"] == null)
        {
          this["standardActionsWithDescriptions"] = new MessageConfigurationElement();
        }
        return (MessageConfigurationElement)this["standardActionsWithDescriptions"];
      }
      set
      {
        this["standardActionsWithDescriptions"] = value;
      }
    }
  }
}
