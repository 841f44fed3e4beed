namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The command group of the commands shown as plain buttons under their parent command: the
    /// group of the standard Remove command they belong to.
    /// </summary>
    internal static class CommandKind
    {
        public const int Button = DefinedGroups.Remove;
    }
}
