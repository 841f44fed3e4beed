using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Represents a condition start rule
    /// </summary>
    public interface IConditionalStartRule
    {
        /// <summary>
        /// Gets or sets a value indicating whether [requires synchronous execution] or not
        /// </summary>
        bool RequiresSync { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [override requires synchronous execution] or not
        /// </summary>
        bool OverrideRequiresSync { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the event.
        /// </summary>
        /// <value>
        /// The type of the event.
        /// </value>
        int EventType { get; set; }

        /// <summary>
        /// Gets or sets the filters.
        /// </summary>
        /// <value>
        /// The filters.
        /// </value>
        List<IResolvable> Filters { get; set; }
        
        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>
        /// The groups.
        /// </value>
        List<IResolvable> Groups { get; set; }

        /// <summary>
        /// Returns the object as an xelent
        /// </summary>
        /// <returns>xelement</returns>
        XElement ToXElement();

        /// <summary>
        /// Resolves this instance.
        /// </summary>
        /// <param name="sourceValues">The source values</param>
        /// <returns>If the groups and filters all resolve to true</returns>
        bool Resolve(Dictionary<string, object> sourceValues);

        /// <summary>
        /// Populates the group with items.
        /// </summary>
        /// <param name="group">The group.</param>
        void PopulateGroupWithItems(FilterGroup group);

        /// <summary>
        /// Generates the title.
        /// </summary>
        /// <param name="beforePropertyText">The before property text.</param>
        /// <returns>The tile</returns>
        string GenerateTitle(string beforePropertyText);
    }
}
