// Stand-in for one command of a pipeline: its text, whether it is a script, and its parameters.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public sealed class Command
    {
        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        public string CommandText { get; }

        public bool IsScript { get; }

        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
    }
}
