namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// Internal names of the SharePoint columns the broker turns into properties of its own: the
    /// attachments, the content type and the template name.
    /// </summary>
    public static class SPSmoFields
    {
        public const string ATTACHMENTS_INTERNALNAME = "Attachments";
        public const string CONTENTTYPE_INTERNALNAME = "ContentType";
        public const string LINKTEMPLATENAME_INTERNALNAME = "LinkTemplateName";
        public const string TEMPLATENAME_INTERNALNAME = "TemplateName";
    }
}
