namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>The factory contract that <see cref="FiltersExpressionCollectionFactory"/> exports: generates model items from a ExpressionCollection and applies changes back.</summary>
    public interface IFiltersExpressionCollectionFactory : IBaseFactory<SourceCode.Forms.Authoring.Filters.ExpressionCollection>
    {
    }
}
