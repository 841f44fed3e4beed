namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Filter Group
    /// </summary>
    public class FilterGroup : IResolvable, IXmlParseable
    {
        private Resolver _resolver = new Resolver();
        /// <summary>
        /// Items is read-only, but this list is shared and filled in place by the
        /// ConditionalStartRule nesting code.
        /// </summary>
        private List<IResolvable> _filterGroup = new List<IResolvable>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterGroup"/> class.
        /// </summary>
        /// <param name="name">The filter group name.</param>
        public FilterGroup(string name)
        {
            this.Name = name;
            this.FilterGroups = new List<FilterGroup>();
        }

        /// <summary>
        /// Gets or sets the start index.
        /// </summary>
        /// <value>The start index.</value>
        public int StartIndex { get; set; }

        /// <summary>
        /// Gets or sets the stop index.
        /// </summary>
        /// <value>The stop index.</value>
        public int StopIndex { get; set; }

        /// <summary>
        /// Gets the index size.
        /// </summary>
        /// <value>The index size.</value>
        public int IndexSize
        {
            get
            {
                // Example: StartIndex 2 and StopIndex 5 give 3, the count of filters spanned minus
                // one.
                return this.StopIndex - this.StartIndex;
            }
        }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Resolving.
        /// </summary>
        ///
        /// <value>
        /// true if Resolving.
        /// </value>
        public bool Resolving { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        ///
        /// <value>
        /// The Name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the items.
        /// </summary>
        ///
        /// <value>
        /// The Items.
        /// </value>
        public List<IResolvable> Items
        {
            get
            {
                return this._filterGroup;
            }
        }

        /// <summary>
        /// Gets or sets the filter groups.
        /// </summary>
        ///
        /// <value>
        /// The FilterGroups.
        /// </value>
        public List<FilterGroup> FilterGroups { get; set; }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        ///
        /// <value>
        /// The Operator.
        /// </value>
        public Operator Operator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is resolved.
        /// </summary>
        ///
        /// <value>
        /// true if Resolved.
        /// </value>
        public bool Resolved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [resolved value].
        /// </summary>
        ///
        /// <value>
        /// true if [resolved value].
        /// </value>
        public bool ResolvedValue { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        ///
        /// <value>
        /// The LogicalOperator.
        /// </value>
        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Parses the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns> The <see cref="FilterGroup" />. </returns>
        public static FilterGroup Parse(XElement element)
        {
            FilterGroup newFilterGroup = new FilterGroup(string.Empty);
            // Name, StartIndex, StopIndex and LogicalOperator are required; a missing attribute
            // throws.
            newFilterGroup.Name = element.Attribute("Name").Value;
            newFilterGroup.StartIndex = int.Parse(element.Attribute("StartIndex").Value);
            newFilterGroup.StopIndex = int.Parse(element.Attribute("StopIndex").Value);

            if (element.Attribute("Resolved") != null)
            {
                newFilterGroup.Resolved = bool.Parse(element.Attribute("Resolved").Value);
            }

            if (element.Attribute("ResolvedValue") != null)
            {
                newFilterGroup.ResolvedValue = bool.Parse(element.Attribute("ResolvedValue").Value);
            }

            // Case-insensitive, so "and" and "AND" both parse; an unknown name throws
            // ArgumentException.
            newFilterGroup.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), element.Attribute("LogicalOperator").Value.ToString(), true);

            return newFilterGroup;
        }

        /// <summary>
        /// Converts to XElement.
        /// </summary>
        /// <returns>The <see cref="XElement" />.</returns>
        public XElement ToXElement()
        {
            // Resolved, ResolvedValue, Operator, Items and FilterGroups are not written, so a
            // round trip keeps only the range, name and operator.
            XElement element = new XElement("FilterGroup");
            XAttribute nameAttribute = new XAttribute("Name", this.Name);
            element.Add(nameAttribute);

            XAttribute startIndexAttribute = new XAttribute("StartIndex", this.StartIndex);
            element.Add(startIndexAttribute);

            XAttribute stopIndexAttribute = new XAttribute("StopIndex", this.StopIndex);
            element.Add(stopIndexAttribute);

            XAttribute logicalOperatorAttribute = new XAttribute("LogicalOperator", this.LogicalOperator.ToString());
            element.Add(logicalOperatorAttribute);

            return element;
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        ///
        /// <returns>
        /// A String that represents the current Object.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Resolves this instance.
        /// </summary>
        ///
        /// <returns>
        /// The <see cref="IResolvable" />.
        /// </returns>
        public IResolvable Resolve()
        {
            // Resolving is set before delegating and never cleared here.
            this.Resolving = true;
            return this._resolver.ResolveFilterGroup(this);
        }

        /// <summary>
        /// Resolves the specified resolver.
        /// </summary>
        ///
        /// <param name="resolver">
        /// The resolver.
        /// </param>
        ///
        /// <returns>
        /// The <see cref="IResolvable" />.
        /// </returns>
        public IResolvable Resolve(Resolver resolver)
        {
            this.Resolving = true;
            return resolver.ResolveFilterGroup(this);
        }
    }
}
