namespace SourceCode.Workflow.Common.SharePoint.Document
{
    /// <summary>
    /// The actions a SharePoint documents event takes; the name is saved with the wizard's settings.
    /// </summary>
    public enum ActionTypes
    {
        None,
        Initial,
        CheckIn,
        CheckOut,
        UndoCheckOut,
        Copy,
        Move,
        Delete,
        Download,
        Upload,
        LoadMetaData,
        UpdateMetaData,
        CreateFolder,
        CreateSubfolder,
        CreateDocSet,
        CreateDocumentSet,
        CheckInDocument,
        CheckOutDocument,
        CopyDocumentTo,
        DeleteDocument,
        MoveDocumentTo,
        UndoCheckOutDocument,
        UpdateMetaDataForDocument
    }
}
