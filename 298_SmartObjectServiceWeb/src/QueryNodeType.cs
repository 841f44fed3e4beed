/*
 * Distinguishes three kinds of query node: function, operator and plain node.
 */
namespace SmartObjectService.Web
{
   public enum QueryNodeType
	{
		Function,
		Operator,
		Node
	}
}
