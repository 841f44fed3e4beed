// Stand-in for the console's standard verbs a node can enable.
using System;

namespace Microsoft.ManagementConsole
{
    [Flags]
    public enum StandardVerbs
    {
        None = 0,
        Refresh = 1,
        Properties = 2
    }
}
