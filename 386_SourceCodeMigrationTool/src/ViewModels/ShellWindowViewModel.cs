using CommunityToolkit.Mvvm.ComponentModel;
using SourceCode.MigrationTool.Properties;

namespace SourceCode.MigrationTool.ViewModels
{
    /// <summary>
    /// Shell view model with an empty title, exposing the post-migration label from resources.
    /// </summary>
    internal class ShellWindowViewModel : ObservableObject, IPageBase
    {
        public string Title => string.Empty;

        public IPageBase ParentPage { get; set; }

        public string PostMigrationText => Resources.Label_PostMigration;
    }
}
