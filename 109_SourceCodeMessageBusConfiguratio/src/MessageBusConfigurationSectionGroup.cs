/*
 * Gives the process one shared entry point to the message bus configuration. Instance returns a
 * single group object, and its properties load the messages and system sections from the
 * application configuration on first use and cache them. Every getter takes the same lock, so
 * concurrent first reads create one cached object. Later reads return that object, which means
 * this group never reloads a section.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration
{
  public class MessageBusConfigurationSectionGroup : ConfigurationSectionGroup
  {
    public static MessageBusConfigurationSectionGroup Instance
    {
      get
      {
        return SingletonController.Instance;
      }
    }

    private object _sync = new object();
    private SmartActionsConfigurationSectionGroup _smartActions;
    public SmartActionsConfigurationSectionGroup SmartActions
    {
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithAnalysisUnawareSynchronization", MessageId = "It's using double checking in a thread safe manner")]
      get
      {
        lock (_sync)
        {
          if (_smartActions == null)
          {
            // This group is created directly rather than through ConfigurationManager, and its own
            // properties load the smartActions sections.
            _smartActions = new SmartActionsConfigurationSectionGroup();
          }
          return _smartActions;
        }
      }
    }

    private SourceCode.MessageBus.Configuration.MessageBus.MessagesConfigurationSection _messages;
    public SourceCode.MessageBus.Configuration.MessageBus.MessagesConfigurationSection Messages
    {
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithAnalysisUnawareSynchronization", MessageId = "It's using double checking in a thread safe manner")]
      get
      {
        lock (_sync)
        {
          if (_messages == null)
          {
            // GetSection returns null when no messageBus/messages section is declared; the
            // fallback then gives an empty section whose message elements all default to enabled.
            _messages = (MessageBus.MessagesConfigurationSection)ConfigurationManager.GetSection("messageBus/messages") ?? new MessageBus.MessagesConfigurationSection();
          }
          return _messages;
        }
      }
    }

    private SourceCode.MessageBus.Configuration.MessageBus.SystemConfigurationSection _system;
    public SourceCode.MessageBus.Configuration.MessageBus.SystemConfigurationSection System
    {
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithAnalysisUnawareSynchronization", MessageId = "It's using double checking in a thread safe manner")]
      get
      {
        lock (_sync)
        {
          if (_system == null)
          {
            _system = (MessageBus.SystemConfigurationSection)ConfigurationManager.GetSection("messageBus/system") ?? new MessageBus.SystemConfigurationSection();
          }
          return _system;
        }
      }
    }

    private static class SingletonController
    {
      /// <summary>
      /// The nested static class creates the instance on or before the first read of Instance, and
      /// the runtime runs this initializer only once.
      /// </summary>
      public static MessageBusConfigurationSectionGroup Instance = new MessageBusConfigurationSectionGroup();
    }
  }
}
