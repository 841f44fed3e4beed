/*
 * Each overload turns one filter expression node type into a string.
 */
namespace SourceCode.SmartObjects.Services.Service.Filters{
    public interface IFilter{
        string visit(FilterExp exp);
        string visit(Equals equals);
        string visit(PropertyExp property);
        string visit(ValueExp value);
    }
}
