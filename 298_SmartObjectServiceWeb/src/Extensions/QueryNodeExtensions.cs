/*
 * Pulls the literal out of a filter operand, looking through one conversion wrapper, and returns
 * null for any other node shape.
 */
using Microsoft.OData.UriParser;

namespace SmartObjectService.Web.Extensions
{
    public static class QueryNodeExtensions
    {
        public static ConstantNode AsConstantNode(this SingleValueNode singleValueNode)
        {
            if (singleValueNode is ConstantNode constantNode)
            {
                return constantNode;
            }

            // The parser may wrap a literal in a ConvertNode to match the property type, so the
            // inner constant is returned instead.
            if (singleValueNode is ConvertNode convertNode && convertNode.Source is ConstantNode convertNodeSource)
            {
                return convertNodeSource;
            }

            return null;
        }
    }
}
