/*
 * Three members, Matches, DescendantMatch and NoMatch, with implicit values zero to two.
 */
namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public enum FilterResultTypes
    {
        Matches,
        DescendantMatch,
        NoMatch
    }
}
