// Stand-in for one named parameter handed to a pipeline command.
namespace System.Management.Automation.Runspaces
{
    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
