// ReSharper disable CheckNamespace
namespace SourceCode.Workflow.Data.Resolvers
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The base for filter expression entries. Level holds the nesting depth.
    /// </summary>
    internal class FilterItem
    {
        public int Level { get; set; }
    }
}
