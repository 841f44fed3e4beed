// Stand-in for a snap-in's entry for one command: its name, the class that implements it and its help file.
namespace System.Management.Automation.Runspaces
{
    public sealed class CmdletConfigurationEntry
    {
        public CmdletConfigurationEntry(string name, Type implementingType, string helpFileName)
        {
            Name = name;
            ImplementingType = implementingType;
            HelpFileName = helpFileName;
        }

        public string Name { get; }

        public Type ImplementingType { get; }

        public string HelpFileName { get; }
    }
}
