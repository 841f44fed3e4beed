// Stand-in for one command of a pipeline: its text and whether it is a script.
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
    }
}
