using System.Collections.Generic;

namespace SourceCode.Configuration.Checklist.Storage
{
    /// <summary>
    /// The named texts of the task file (its resource elements), which the {res:Resource name} resolver
    /// and the default help file look up.
    /// </summary>
    public static class TaskResources
    {
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        internal static void Add(string name, string value)
        {
            lock (Values)
                Values[name] = value;
        }

        /// <summary>
        /// The text of the name, or the name itself when the task file gives none.
        /// </summary>
        public static string Lookup(string name)
        {
            lock (Values)
                return name != null && Values.TryGetValue(name, out string value) ? value : name;
        }
    }
}
