// Stand-in for the parameters of one pipeline command, in the order they were added.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public sealed class CommandParameterCollection : List<KeyValuePair<string, object>>
    {
        public void Add(string name, object value)
        {
            Add(new KeyValuePair<string, object>(name, value));
        }

        public void Add(CommandParameter parameter)
        {
            Add(parameter.Name, parameter.Value);
        }
    }
}
