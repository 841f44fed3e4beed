namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Xml.Linq;

    /// <summary>
    /// Filter Line
    /// </summary>
    public class FilterLine : IResolvable, IXmlParseable
    {
        private Resolver _resolver = new Resolver();

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterLine"/> class.
        /// </summary>
        /// <param name="name">The filter line name.</param>
        public FilterLine(string name)
        {
            this.Name = name;
            this.FilterGroups = new List<FilterGroup>();
            this.Left = new Left();
            this.Right = new Right();
        }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        ///
        /// <value>
        /// The Name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the filter groups.
        /// </summary>
        ///
        /// <value>
        /// The FilterGroups.
        /// </value>
        public List<FilterGroup> FilterGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is resolved.
        /// </summary>
        ///
        /// <value>
        /// true if Resolved.
        /// </value>
        public bool Resolved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [value is resolved].
        /// </summary>
        ///
        /// <value>
        /// true if [value is resolved].
        /// </value>
        public bool ResolvedValue { get; set; }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        ///
        /// <value>
        /// The Operator.
        /// </value>
        public Operator Operator { get; set; }

        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        ///
        /// <value>
        /// The LogicalOperator.
        /// </value>
        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        ///
        /// <value>
        /// The Left.
        /// </value>
        public Left Left { get; set; }

        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        ///
        /// <value>
        /// The Right.
        /// </value>
        public Right Right { get; set; }

        /// <summary>
        /// Generates a title
        /// </summary>
        /// <param name="beforePropertyText">Text for suffixed before SharePoint fields</param>
        /// <returns>
        /// Title string
        /// </returns>
        public string GenerateTitle(string beforePropertyText)
        {
            StringBuilder titleBuilder = new StringBuilder();

            if (this.Left != null)
            {
                titleBuilder.Append("(");

                // Left falls back to its raw Value when the source is not a SharePointField.
                if (this.Left.Source != null && this.Left.Source is SharePointField)
                {
                    string spTitle = this.GetTitle(this.Left.Source as SharePointField, beforePropertyText);
                    titleBuilder.Append(spTitle);
                }
                else
                {
                    titleBuilder.Append(this.Left.Value);
                }
            }

            titleBuilder.Append(" ");
            titleBuilder.Append(this.Operator.ToString());
            titleBuilder.Append(" ");

            if (this.Right != null)
            {
                if (this.Right.Source != null && this.Right.Source is SharePointField)
                {
                    string spTitle = this.GetTitle(this.Right.Source as SharePointField, beforePropertyText);
                    titleBuilder.Append(spTitle);
                }
                else
                {
                    // Date formatting applies only when Left.Source is a SharePointField of DateTime type.
                    if (this.Left != null && this.Left.Source is SharePointField && (this.Left.Source as SharePointField).FieldSmartObjectPropertyType.Equals("System.DateTime", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(Convert.ToString(this.Right.Value)))
                    {
                        // The value is read with invariant date format and printed with the
                        // current culture's default DateTime format.
                        titleBuilder.Append(DateTime.Parse(this.Right.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat).ToString());
                    }
                    else
                    {
                        titleBuilder.Append(this.Right.Value);
                    }
                }
            }

            titleBuilder.Append(")");

            return titleBuilder.ToString();
        }

        /// <summary>
        /// Generates the title.
        /// </summary>
        /// <param name="leftTile">The left tile.</param>
        /// <param name="rightTile">The right tile.</param>
        /// <param name="coperator">The coperator.</param>
        /// <returns></returns>
        public static string GenerateTitle(string leftTile, string rightTile, string coperator)
        {
            StringBuilder titleBuilder = new StringBuilder();

            titleBuilder.Append("(");
            titleBuilder.Append(leftTile);
            titleBuilder.Append(" ");
            titleBuilder.Append(coperator.ToString());
            titleBuilder.Append(" ");
            titleBuilder.Append(rightTile);
            titleBuilder.Append(")");

            return titleBuilder.ToString();
        }

        /// <summary>
        /// Parses the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns> The <see cref="FilterLine" />. </returns>
        public static FilterLine Parse(XElement element)
        {
            // The filter name comes from the Title attribute, mirroring ToXElement.
            FilterLine newFilterLine = new FilterLine(element.Attribute("Title").Value);

            // Resolved and ResolvedValue are optional and default to false.
            bool resolved = false;
            if (element.Attribute("Resolved") != null)
            {
                resolved = bool.Parse(element.Attribute("Resolved").Value);
            }

            bool resolvedValue = false;
            if (element.Attribute("ResolvedValue") != null)
            {
                resolvedValue = bool.Parse(element.Attribute("ResolvedValue").Value);
            }

            newFilterLine.Resolved = resolved;
            newFilterLine.ResolvedValue = resolvedValue;
            newFilterLine.Operator = (Operator)Enum.Parse(typeof(Operator), element.Attribute("Operator").Value.ToString(), true);
            newFilterLine.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), element.Attribute("LogicalOperator").Value.ToString(), true);

            // parse left
            Left left = new Left();
            // Left and Right elements with Key and Value attributes are required; missing ones
            // throw before the null checks below run.
            left.Key = element.Element("Left").Attribute("Key").Value;
            left.Value = element.Element("Left").Attribute("Value").Value;

            SharePointField sp = null;
            // Only a SharePointField inside Source is recognised; any other source is dropped and
            // Source becomes null.
            if (element.Element("Left") != null && element.Element("Left").Element("Source") != null && element.Element("Left").Element("Source").Element("SharePointField") != null)
            {
                sp = SharePointField.Parse(element.Element("Left").Element("Source").Element("SharePointField"));
                left.Source = sp;
            }
            else
            {
                left.Source = null;
            }

            newFilterLine.Left = left;

            // parse right
            Right right = new Right();
            right.Key = element.Element("Right").Attribute("Key").Value;
            right.Value = element.Element("Right").Attribute("Value").Value;

            if (element.Element("Right") != null && element.Element("Right").Element("Source") != null && element.Element("Right").Element("Source").Element("SharePointField") != null)
            {
                sp = SharePointField.Parse(element.Element("Right").Element("Source").Element("SharePointField"));
                right.Source = sp;
            }
            else
            {
                right.Source = null;
            }

            newFilterLine.Right = right;

            // parse filter groups
            var groups = element.Elements("FilterGroups");
            foreach (var group in groups)
            {
                FilterGroup newFilterGroup = FilterGroup.Parse(group);
                newFilterLine.FilterGroups.Add(newFilterGroup);
            }

            return newFilterLine;
        }

        /// <summary>
        /// Converts to XElement.
        /// </summary>
        /// <returns>XML Element</returns>
        public XElement ToXElement()
        {
            XElement element = new XElement("FilterLine");
            XAttribute titleAttribute = new XAttribute("Title", this.Name);
            element.Add(titleAttribute);

            XAttribute logicalOperatorAttribute = new XAttribute("LogicalOperator", this.LogicalOperator.ToString());
            element.Add(logicalOperatorAttribute);

            element.Add(this.Left.ToXElement());

            XAttribute operatorAttribute = new XAttribute("Operator", this.Operator);
            element.Add(operatorAttribute);

            element.Add(this.Right.ToXElement());

            // Built and filled but never added to element, so FilterGroups is not written out.
            XElement filterGroupsElement = new XElement("FilterGroups");

            foreach (FilterGroup filter in this.FilterGroups)
            {
                XElement filterElement = filter.ToXElement();
                filterGroupsElement.Add(filterElement);
            }

            return element;
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>A String that represents the current Object.</returns>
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
            return this._resolver.ResolveFilter(this);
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
            return resolver.ResolveFilter(this);
        }

        private string GetTitle(SharePointField spField, string beforePropertyText)
        {
            string title = spField.FieldTitle;

            if (!spField.BeforeProperty)
            {
                return title;
            }

            // With BeforeProperty set, the text is appended after one space, e.g. "Status" and
            // "(before)" give "Status (before)".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", title, beforePropertyText);
        }
    }
}
