namespace SourceCode.MigrationTool.ViewModels
{
    /// <summary>
    /// A page the shell window shows: its title, and the page it was reached from.
    /// </summary>
    internal interface IPageBase
    {
        string Title { get; }

        IPageBase ParentPage { get; set; }
    }
}
