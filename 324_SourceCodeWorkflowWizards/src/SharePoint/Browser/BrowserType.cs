namespace SourceCode.Workflow.Wizards.SharePoint.Browser
{
    /// <summary>
    /// What the SharePoint browser dialog lists for the user to pick.
    /// </summary>
    public enum BrowserType
    {
        Lists,
        AllLists,
        DocumentLibraries,
        Folders,
        FoldersExcludingDocumentSets,
        DocumentSets,
        ContentTypes,
        ListTemplates,
        WebTemplates,
        WebParts,
        PageLayouts,
        DocumentTemplates,
        DocumentConverters,
        FormTemplates,
        UsersGroups,
        SPGroups,
        Holds
    }
}
