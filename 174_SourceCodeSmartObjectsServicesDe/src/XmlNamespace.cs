namespace SourceCode.SmartObjects.Services.Deployment
{
    /// <summary>
    /// The namespaces of the forms, workflow and SharePoint types in the deployment model.
    /// </summary>
    internal static class XmlNamespace
    {
        public const string SmartForms = "urn:SourceCode/SmartForms";
        public const string Workflow = "urn:SourceCode/Workflow";
        public const string SharePoint = "urn:SourceCode/SharePoint";
    }
}
