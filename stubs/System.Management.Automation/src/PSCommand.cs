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
    }
}
