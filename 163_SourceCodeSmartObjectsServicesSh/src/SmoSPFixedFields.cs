namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// Internal names of SharePoint's fixed list and library columns that the broker handles
    /// itself: the file name it always keeps, and the display-only columns it never describes.
    /// </summary>
    public static class SmoSPFixedFields
    {
        public const string FILELEAFREF_INTERNALNAME = "FileLeafRef";
        public const string EDIT_INTERNALNAME = "Edit";
        public const string LINKTITLE_INTERNALNAME = "LinkTitle";
        public const string LINKTITLENOMENU_INTERNALNAME = "LinkTitleNoMenu";
        public const string DOCICON_INTERNALNAME = "DocIcon";
        public const string LINKFILENAME_INTERNALNAME = "LinkFilename";
        public const string LINKFILENAMENOMENU_INTERNALNAME = "LinkFilenameNoMenu";
        public const string FILESIZEDISPLAY_INTERNALNAME = "FileSizeDisplay";
        public const string PARENTVERSIONSTRING_INTERNALNAME = "ParentVersionString";
        public const string PARENTLEAFNAME_INTERNALNAME = "ParentLeafName";
        public const string SELECTFILENAME_INTERNALNAME = "SelectFilename";
        public const string NAMEORTITLE_INTERNALNAME = "NameOrTitle";
        public const string PREVIEWONFORM_INTERNALNAME = "PreviewOnForm";
        public const string _DLC_DOCID_INTERNALNAME = "_dlc_DocId";
        public const string URLNOMENU_INTERNALNAME = "URLNoMenu";
        public const string WORKSPACELINK_INTERNALNAME = "WorkspaceLink";
    }
}
