using System;
using System.Collections.Generic;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// The environment fields of an auto-discover response.
    /// </summary>
    [Serializable]
    public class AutoDiscoverEnvironment
    {
        private readonly List<AutoDiscoverField> _fields = new List<AutoDiscoverField>();

        public List<AutoDiscoverField> Fields
        {
            get { return _fields; }
        }
    }
}
