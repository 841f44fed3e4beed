/*
 * One comparison between a Left and a Right operand, joined to its neighbours by its
 * LogicalOperator. It renders a readable title, which ConditionalStartRule chains with each line's
 * logical operator. It also round-trips through XML and resolves through a Resolver. An operand
 * whose source is a SharePointField is shown by the field title instead of its raw value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    public class FilterLine : IResolvable, IXmlParseable
    {
        public int Order { get; set; }

        public string Name { get; set; }
        public List<FilterGroup> FilterGroups { get; set; }

        public bool Resolved { get; set; }
        public bool ResolvedValue { get; set; }

        public Operator Operator { get; set; }
        public LogicalOperator LogicalOperator { get; set; }

        public Left Left { get; set; }
        public Right Right { get; set; }

        /// <summary>
        /// Produces "(left operator right)". A SharePointField operand is shown through GetTitle,
        /// and any other operand by its Value. For example, Left.Value "a" and Right.Value "b" with
        /// no sources give "(a " + Operator + " b)", where the Operator enum name is used as it is.
        /// </summary>
        public string GenerateTitle(string beforePropertyText)
        {
            StringBuilder builder = new StringBuilder();
            if (Left != null)
            {
                builder.Append("(");
                if (Left.Source != null && Left.Source is SharePointField)
                {
                    string spPropertyTitle = GetTitle(Left.Source as SharePointField, beforePropertyText);
                    builder.Append(spPropertyTitle);
                }
                else
                {
                    builder.Append(Left.Value);
                }
            }
            builder.Append(" ");
            builder.Append(Operator.ToString());
            builder.Append(" ");
            if (Right != null)
            {
                if (Right.Source != null && Right.Source is SharePointField)
                {
                    string spPropertyTitle = GetTitle(Right.Source as SharePointField, beforePropertyText);
                    builder.Append(spPropertyTitle);
                }
                else if (Left != null && Left.Source is SharePointField && (Left.Source as SharePointField).FieldSmartObjectPropertyType.Equals("System.DateTime", StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(Convert.ToString(Right.Value)))
                {
                    // This branch runs when the left field's type is System.DateTime (compared
                    // ignoring case) and the right value is non-empty. The value is parsed with
                    // invariant date rules, then printed with DateTime.ToString in the current
                    // culture.
                    builder.Append(DateTime.Parse(Right.Value.ToString(), System.Globalization.DateTimeFormatInfo.InvariantInfo).ToString());
                }
                else
                {
                    builder.Append(Right.Value);
                }
            }
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Builds the same parenthesised shape from titles that are already formatted: ("A", "B",
        /// "And") gives "(A And B)".
        /// </summary>
        public static string GenerateTitle(string leftTile, string rightTile, string coperator)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("(");
            builder.Append(leftTile);
            builder.Append(" ");
            builder.Append(coperator.ToString());
            builder.Append(" ");
            builder.Append(rightTile);
            builder.Append(")");
            return builder.ToString();
        }

        private Resolver _resolver = new Resolver();

        /// <summary>
        /// Starts with empty Left and Right operands, so GenerateTitle and ToXElement can use them
        /// before any parse. Parse replaces both.
        /// </summary>
        public FilterLine(string name)
        {
            Name = name;
            FilterGroups = new List<FilterGroup>();
            this.Left = new Left();
            this.Right = new Right();
        }

        public static FilterLine Parse(XElement element)
        {
            // The Title attribute becomes Name. Operator, LogicalOperator and each side's Key and
            // Value are required, while Resolved and ResolvedValue default to false when absent.
            FilterLine rule = new FilterLine(element.Attribute("Title").Value);
            bool resolved = false;
            if(element.Attribute("Resolved") != null)
                resolved = bool.Parse(element.Attribute("Resolved").Value);
            bool resolvedValue = false;
            if(element.Attribute("ResolvedValue") != null)
                resolvedValue = bool.Parse(element.Attribute("ResolvedValue").Value);
            rule.Resolved = resolved;
            rule.ResolvedValue = resolvedValue;
            // Both enums are matched ignoring case, so stored names need not match the declared
            // casing.
            rule.Operator = (Operator)Enum.Parse(typeof(Operator), element.Attribute("Operator").Value.ToString(), true);
            rule.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), element.Attribute("LogicalOperator").Value.ToString(), true);
            Left left = new Left();
            left.Key = element.Element("Left").Attribute("Key").Value;
            left.Value = element.Element("Left").Attribute("Value").Value;

            SharePointField field = null;
            // A side gets a Source only when it has a Source child that holds a SharePointField.
            // Otherwise Source is set to null, and GenerateTitle then falls back to the raw Value.
            if ((element.Element("Left") != null && element.Element("Left").Element("Source") != null) && element.Element("Left").Element("Source").Element("SharePointField") != null)
            {
                field = SharePointField.Parse(element.Element("Left").Element("Source").Element("SharePointField"));
                left.Source = field;
            }
            else
            {
                left.Source = null;
            }
            rule.Left = left;

            Right right = new Right();
            right.Key = element.Element("Right").Attribute("Key").Value;
            right.Value = element.Element("Right").Attribute("Value").Value;

            if ((element.Element("Right") != null && element.Element("Right").Element("Source") != null) && element.Element("Right").Element("Source").Element("SharePointField") != null)
            {
                field = SharePointField.Parse(element.Element("Right").Element("Source").Element("SharePointField"));
                right.Source = field;
            }
            else
            {
                right.Source = null;
            }
            rule.Right = right;

            // Each child named FilterGroups, not FilterGroup, is parsed as one group.
            foreach (XElement groupElement in element.Elements("FilterGroups"))
            {
                FilterGroup group = FilterGroup.Parse(groupElement);
                rule.FilterGroups.Add(group);
            }
            return rule;
        }

        /// <summary>
        /// Writes Name as Title and the operators as attributes, and writes the two sides as Left
        /// and Right children, under the names Parse reads back.
        /// </summary>
        public XElement ToXElement()
        {
            XElement element = new XElement("FilterLine");
            var title = new XAttribute("Title", Name);
            element.Add(title);
            var logicalOperator = new XAttribute("LogicalOperator", LogicalOperator.ToString());
            element.Add(logicalOperator);
            element.Add(Left.ToXElement());
            var _operator = new XAttribute("Operator", Operator);
            element.Add(_operator);
            element.Add(Right.ToXElement());
            XElement groupsElement = new XElement("FilterGroups");
            foreach (var group in FilterGroups)
            {
                XElement groupElement = group.ToXElement();
                groupsElement.Add(groupElement);
            }
            return element;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Uses this line's own Resolver, built without source values. The overload below lets a
        /// caller pass a resolver that holds them.
        /// </summary>
        public IResolvable Resolve()
        {
            return _resolver.ResolveFilter(this);
        }
        public IResolvable Resolve(Resolver resolver)
        {
            return resolver.ResolveFilter(this);
        }
        /// <summary>
        /// When BeforeProperty is set, appends the caller's text after the field title, separated
        /// by one space: title "X" and text "Y" give "X Y". Otherwise it returns the title alone.
        /// </summary>
        private string GetTitle(SharePointField spField, string beforePropertyText)
        {
            string spPropertyTitle = spField.FieldTitle;

            if (!spField.BeforeProperty)
            {
                return spPropertyTitle;
            }
            else
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", spPropertyTitle, beforePropertyText);
            }
        }
    }
}
