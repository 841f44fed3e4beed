// Helpers.cs imports this namespace but uses none of its types, and no assembly of the build declares
// it; this declaration gives that using directive its namespace.
namespace SourceCode.Workflow.ItemReferences.Repository
{
}
