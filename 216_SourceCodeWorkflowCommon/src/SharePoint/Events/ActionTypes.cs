namespace SourceCode.Workflow.Common.SharePoint.Events
{
    /// <summary>
    /// What a SharePoint events event listens to or manages; the name is saved with the wizard's settings.
    /// </summary>
    public enum ActionTypes
    {
        None,
        Manage,
        Web,
        List,
        ListItem,
        Item,
        Document,
        ContentType,
        CreateItem,
        ListItemChanged,
        ListItemDeleted,
        ListFieldChanged,
        ContentTypeChanged,
        EventsForLists,
        EventsForListItems,
        EventsForListChangeset,
        EventsForListItemsChangeset
    }
}
