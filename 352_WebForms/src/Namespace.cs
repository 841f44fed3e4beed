// UserSearch.aspx.cs imports SourceCode.Framework.BuildingBlocks.Security but uses none of its types; this
// declaration gives its using directive its namespace.
namespace SourceCode.Framework.BuildingBlocks.Security
{
}
