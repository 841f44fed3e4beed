// ServiceObjects/Signer.cs imports SourceCode.SmartObjects.Types but uses none of its types; this
// declaration gives that using directive its namespace.
namespace SourceCode.SmartObjects.Types
{
}
