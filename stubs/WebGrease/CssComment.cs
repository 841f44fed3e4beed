// Stand-in (see the project file): which comments of a style sheet are kept.
namespace Microsoft.Ajax.Utilities
{
    public enum CssComment
    {
        Important,
        None,
        All,
        Hacks
    }
}
