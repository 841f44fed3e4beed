namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// The way a SharePoint site signs its users in, as its authentication web service reports it.
    /// </summary>
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum AuthenticationMode
    {
        Forms
    }
}
