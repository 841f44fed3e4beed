/*
 * Enumerates three kinds of query node: function, operator and node.
 */
namespace SmartObjectService.Web
{
  public enum QueryNodeType
  {
    Function,
    Operator,
    Node,
  }
}
