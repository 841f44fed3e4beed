/*
 * Names the kinds of SQL text fragments, from select lists and search conditions to ordering and
 * table joins.
 */
namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// SQL string type
    /// </summary>
    internal enum SQLStringType
    {
        SelectList,
        SelectListMain,
        WhereSearchCondition,
        GroupByExpression,
        HavingSearchCondition,
        OrderExpression,
        TableJoin
    }
}
