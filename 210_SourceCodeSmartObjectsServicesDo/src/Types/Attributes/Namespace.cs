// FolderServiceObject.cs and RecipientTypeServiceObject.cs import
// SourceCode.SmartObjects.Services.DocuSign.Types.Attributes but use none of its types; this
// declaration gives that using directive its namespace.
namespace SourceCode.SmartObjects.Services.DocuSign.Types.Attributes
{
}
