namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// Whether a page of a site differs from its site definition, as the webs web service reports.
    /// </summary>
    public enum CustomizedPageStatus
    {
        None,
        Uncustomized,
        Customized
    }
}
