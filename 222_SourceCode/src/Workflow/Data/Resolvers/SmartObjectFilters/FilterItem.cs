// ReSharper disable CheckNamespace
namespace SourceCode.Workflow.Data.Resolvers.SmartObjectFilters
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The base for filter expression entries in this namespace. Level holds the nesting depth.
    /// </summary>
    internal class FilterItem
    {
        public int Level { get; set; }
    }
}
