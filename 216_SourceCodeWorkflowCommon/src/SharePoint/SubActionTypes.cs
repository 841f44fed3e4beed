namespace SourceCode.Workflow.Common.SharePoint
{
    /// <summary>
    /// What a SharePoint document or list item action works on, and where its values come from; the name is saved with the wizard's settings.
    /// </summary>
    public enum SubActionTypes
    {
        Unknown,
        Settings,
        ProcessField,
        PartOfProcess,
        ProcessId,
        Document,
        Item,
        FileSystem,
        K,
        KFV,
        FormField,
        XmlAttachment,
        XMLAttachment,
        XmlAttributes,
        XmlAtt,
        XMLATT,
        Advanced,
        SaveUserNameToSPO,
        UploadK,
        UploadFileSystem,
        UploadXmlAtt,
        Document_UploadK,
        Document_UploadXmlAtt,
        UpdateSharePoint,
        CheckIn,
        Delete
    }
}
