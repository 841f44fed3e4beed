// Filters/LogicalExpression.cs and Filters/ValueExpression.cs import SourceCode.Utilities but use
// none of its types; this declaration gives those using directives their namespace.
namespace SourceCode.Utilities
{
}
