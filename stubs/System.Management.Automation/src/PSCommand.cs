// Stand-in for a PowerShell command list: keeps the commands in order.
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class PSCommand
    {
        public List<Command> Commands { get; } = new List<Command>();

        public PSCommand AddCommand(string command)
        {
            Commands.Add(new Command(command));
            return this;
        }

        public PSCommand AddCommand(Command command)
        {
            Commands.Add(command);
            return this;
        }

        public PSCommand AddParameter(string parameterName, object value)
        {
            // If no command has been added yet, the index is -1 and this throws
            // ArgumentOutOfRangeException, where PowerShell throws an invalid-operation error.
            Commands[Commands.Count - 1].Parameters.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public PSCommand AddScript(string script)
        {
            Commands.Add(new Command(script, true));
            return this;
        }

        public PSCommand AddParameter(string parameterName)
        {
            return AddParameter(parameterName, true);
        }
    }
}
