/*
 * Lists the method names of the document set service object. Each value equals its constant name
 * and is matched as an exact string. Every operation has a ById form except GetDocumentSets,
 * CreateDocumentSet and RestoreDocumentSet.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class DocumentSetMethod
    {
        // Public methods
        // DocumentSets
        public const string GetDocumentSets = "GetDocumentSets";

        // Get DocumentSet
        public const string GetDocumentSet = "GetDocumentSet";

        public const string GetDocumentSetById = "GetDocumentSetById";

        // Get DocumentSetDocuments
        public const string GetDocumentSetDocuments = "GetDocumentSetDocuments";

        public const string GetDocumentSetDocumentsById = "GetDocumentSetDocumentsById";

        //// AddDocumentSet
        public const string CreateDocumentSet = "CreateDocumentSet";

        // UpdateDocumentSet
        public const string UpdateDocumentSet = "UpdateDocumentSet";

        public const string UpdateDocumentSetById = "UpdateDocumentSetById";

        // RenameDocumentSet
        public const string RenameDocumentSet = "RenameDocumentSet";

        public const string RenameDocumentSetById = "RenameDocumentSetById";

        // DeleteDocumentSet
        public const string DeleteDocumentSet = "DeleteDocumentSet";

        public const string DeleteDocumentSetById = "DeleteDocumentSetById";

        // RecycleDocumentSet
        public const string RecycleDocumentSet = "RecycleDocumentSet";

        public const string RecycleDocumentSetById = "RecycleDocumentSetById";

        // RestoreDocumentSet
        public const string RestoreDocumentSet = "RestoreDocumentSet";

        // CopyDocumentSet
        public const string CopyDocumentSet = "CopyDocumentSet";

        public const string CopyDocumentSetById = "CopyDocumentSetById";

        // MoveDocumentSet
        public const string MoveDocumentSet = "MoveDocumentSet";

        public const string MoveDocumentSetById = "MoveDocumentSetById";
    }
}
