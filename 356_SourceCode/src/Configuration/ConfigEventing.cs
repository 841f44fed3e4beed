/*
 * Static event hub: OnConfigChanged raises ConfigChanged with the given token list, and does
 * nothing when no handler is subscribed.
 */
using System.Collections.Generic;

namespace SourceCode.Configuration
{
    public class ConfigEventing
    {
        public static event ConfigChangedEventHandler ConfigChanged;

        public static void OnConfigChanged(List<string> variableTokens)
        {
            ConfigChanged?.Invoke(variableTokens);
        }
    }
}
