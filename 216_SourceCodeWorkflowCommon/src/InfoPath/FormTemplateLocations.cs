namespace SourceCode.Workflow.Common.InfoPath
{
    /// <summary>
    /// Where an InfoPath form template is kept, deployed to, or where a submitted form is saved.
    /// </summary>
    public enum FormTemplateLocations
    {
        None,
        NotSet,
        FileSystem,
        ProjectSystem,
        SharePoint,
        ElsewhereOnServer,
        WebServer,
        NetworkLocation,
        SPFormLibrary,
        SPDocumentLibrary,
        SPContentType,
        SharePointFormLibrary,
        SharePointWorkspace,
        DeploymentPathToken,
        TemplatePath,
        InfoPath,
        InfoPath2007Template,
        UseCustom,
        UncOrHttp,
        Connector,
        NetworkShare,
        Network,
        Embedded,
        Project,
        DoNotSave,
        InSharePointForm,
        InWorkflowServer
    }
}
