namespace SourceCode.Workflow.Common.SharePoint.ProcessFields
{
    /// <summary>
    /// The kinds of SharePoint item a process field describes; the name is written in the Type
    /// attribute of the field's Items root (empty for any kind, and for a group).
    /// </summary>
    public enum ItemTypes
    {
        None,
        All,
        Item,
        File,
        Document,
        Link,
        Content,
        Std,
        ListItem,
        Pages,
        Documents,
        ListItems,
        Records,
        StartDate,
        DueDate,
        Group,
        RecordsManagement,
        Custom,
        Attachments,
        List,
        Version
    }
}
