// Stand-in for SourceCode.EnvironmentServices' setting: a named item of a settings category that holds one value
// and one metadata document per key.
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.EnvironmentServices
{
    public class Setting<T>
    {
        private readonly Dictionary<string, T> _values = new Dictionary<string, T>();
        private readonly Dictionary<string, XDocument> _metadata = new Dictionary<string, XDocument>();

        public Setting(string uniqueIdentifier)
        {
            UniqueIdentifier = uniqueIdentifier;
        }

        public string UniqueIdentifier { get; private set; }

        public bool TryGetValue(string key, out T value)
        {
            return _values.TryGetValue(key, out value);
        }

        public XDocument GetMetadata(string key)
        {
            XDocument metadata;
            return _metadata.TryGetValue(key, out metadata) ? metadata : null;
        }

        internal void Set(string key, T value, XDocument metadata)
        {
            _values[key] = value;
            _metadata[key] = metadata;
        }
    }
}
