using SourceCode.MessageBus.Configuration;

namespace SourceCode.MessageBus
{
    public static class ListenerContextExtensions
    {
        /// <summary>
        /// Whether the first word of the message is the keyword or one of its synonyms.
        /// </summary>
        public static bool Search(this ListenerContext context, SynonymActionConfigurationElementCollection synonyms, string keyword)
        {
            return synonyms.Match(keyword, context.FirstWord);
        }
    }
}
