using System.Collections.Generic;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// An interface that is implemented by objects that need to be resolvable based on conditional values
    /// </summary>
    public interface IResolvable
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the filter groups.
        /// </summary>
        /// <value>
        /// The filter groups.
        /// </value>
        List<FilterGroup> FilterGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IResolvable"/> is resolved.
        /// </summary>
        /// <value>
        ///   <c>true</c> if resolved; otherwise, <c>false</c>.
        /// </value>
        bool Resolved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [resolved value].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [resolved value]; otherwise, <c>false</c>.
        /// </value>
        bool ResolvedValue { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>
        /// The logical operator.
        /// </value>
        LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Resolves this instance.
        /// </summary>
        /// <returns>The resolved object</returns>
        IResolvable Resolve();

        /// <summary>
        /// Resolves with the specified resolver.
        /// </summary>
        /// <param name="resolver">The resolver.</param>
        /// <returns>The resolved object</returns>
        IResolvable Resolve(Resolver resolver);
    }
}
