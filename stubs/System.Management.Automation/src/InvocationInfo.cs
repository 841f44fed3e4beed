// Stand-in for PowerShell's record of a command invocation: the parameters given on the command line.
using System.Collections.Generic;

namespace System.Management.Automation
{
    public class InvocationInfo
    {
        public string InvocationName { get; set; }

        public Dictionary<string, object> BoundParameters { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }
}
