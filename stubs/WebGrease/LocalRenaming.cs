// Stand-in (see the project file): how far local variables of a script are renamed.
namespace Microsoft.Ajax.Utilities
{
    public enum LocalRenaming
    {
        KeepAll,
        KeepLocalizationVars,
        CrunchAll
    }
}
