using System;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// One environment field of an auto-discover response; IsDefault holds "True" or "False".
    /// </summary>
    [Serializable]
    public class AutoDiscoverField
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        public string IsDefault { get; set; }
    }
}
