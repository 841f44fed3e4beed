/*
 * Lazily loads and caches the two smartActions sections for
 * MessageBusConfigurationSectionGroup.SmartActions. Both getters share one lock, so concurrent
 * first reads produce a single instance of each section.
 */
using System.Configuration;

namespace SourceCode.MessageBus.Configuration
{
  public class SmartActionsConfigurationSectionGroup : ConfigurationSectionGroup
  {
    private object _sync = new object();
    private SmartActions.MessagesConfigurationSection _messages;
    public SmartActions.MessagesConfigurationSection Messages
    {
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithAnalysisUnawareSynchronization", MessageId = "It's using double checking in a thread safe manner")]
      get
      {
        lock (_sync)
        {
          if (_messages == null)
          {
            // When there is no messageBus/smartActions/messages section, an empty one supplies
            // enabled default messages.
            _messages = (SmartActions.MessagesConfigurationSection)ConfigurationManager.GetSection("messageBus/smartActions/messages") ?? new SmartActions.MessagesConfigurationSection();
          }
          return _messages;
        }
      }
    }

    private SmartActions.SynonymsConfigurationSection _synonyms;
    public SmartActions.SynonymsConfigurationSection Synonyms
    {
      get
      {
        lock (_sync)
        {
          if (_synonyms == null)
          {
            // The fallback synonyms section holds empty collections, so Match on it succeeds only
            // on direct equality.
            _synonyms = (SmartActions.SynonymsConfigurationSection)ConfigurationManager.GetSection("messageBus/smartActions/synonyms") ?? new SmartActions.SynonymsConfigurationSection();
          }
          return _synonyms;
        }
      }
    }
  }
}
