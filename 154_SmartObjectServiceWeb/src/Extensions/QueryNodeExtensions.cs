/*
 * Returns the constant behind a value node, looking through one ConvertNode wrapper, or null when
 * neither form matches.
 */
using Microsoft.Data.OData.Query.SemanticAst;

namespace SmartObjectService.Web.Extensions
{
  public static class QueryNodeExtensions
  {
    public static ConstantNode AsConstantNode(this SingleValueNode singleValueNode)
    {
      if (singleValueNode is ConstantNode constant)
      {
        return constant;
      }

      return (singleValueNode as ConvertNode)?.Source as ConstantNode;
    }
  }
}
