// Stand-in (see the project file): how a script's eval calls bound the renaming of its variables.
namespace Microsoft.Ajax.Utilities
{
    public enum EvalTreatment
    {
        Ignore,
        MakeImmediateSafe,
        MakeAllSafe
    }
}
