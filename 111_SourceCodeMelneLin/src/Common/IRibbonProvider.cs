namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A plug-in that adds ribbon contexts: the contexts it describes, whether one is shown, and the handling of
    /// its buttons' commands.
    /// </summary>
    public interface IRibbonProvider
    {
        Context[] GetContext();

        ContextShowType ContextShown(string contextName);

        object HandleEvent(object obj, string RibbonTheme, SourceCode.ProjectSystem.ProjectFolder folder);
    }
}
