/*
 * Used by OnItemsRefreshing and OnItemsRefreshed; handlers receive only the sender.
 */
namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public delegate void ItemsRefreshedHandler(object sender);
}
