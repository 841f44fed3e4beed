namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FiltersLogicalExpressionCollectionFactory"/> exports: generates model items from a LogicalExpressionCollection and applies changes back.</summary>
    public interface IFiltersLogicalExpressionCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Filters.LogicalExpressionCollection>
    {
    }
}
