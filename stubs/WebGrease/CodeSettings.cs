// Stand-in (see the project file): the settings a script bundle is minified with.
namespace Microsoft.Ajax.Utilities
{
    public class CodeSettings
    {
        public EvalTreatment EvalTreatment { get; set; }

        public bool PreserveImportantComments { get; set; } = true;

        public bool ReorderScopeDeclarations { get; set; } = true;

        public LocalRenaming LocalRenaming { get; set; } = LocalRenaming.CrunchAll;

        public string NoAutoRenameList { get; set; }
    }
}
