/*
 * A named, inclusive range of filter positions, from StartIndex to StopIndex, that is nested and
 * resolved as one unit. Parse reads it from XML, and ToXElement writes back only the name, the
 * indices and the logical operator. Items is filled while resolving by ConditionalStartRule, which
 * treats the indices as 1-based. Resolve then hands the group to a Resolver.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    public class FilterGroup : IResolvable, IXmlParseable
    {
        public int StartIndex { get; set; }
        public int StopIndex { get; set; }
        /// <summary>
        /// This is the distance between the bounds, not the item count. StartIndex 2 and StopIndex
        /// 4 cover Filters[1..3], which is three items, yet IndexSize is 2. ConditionalStartRule
        /// sorts and nests groups by this value.
        /// </summary>
        public int IndexSize { get { return StopIndex - StartIndex; } }
        public int Order { get; set; }

        private Resolver _resolver = new Resolver();
        private List<IResolvable> _filterGroup = new List<IResolvable>();

        public bool Resolving { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Returns the backing list itself, so callers fill the group by adding filter lines and
        /// nested groups to it.
        /// </summary>
        public List<IResolvable> Items { get { return _filterGroup; } }

        public List<FilterGroup> FilterGroups { get; set; }
        public Operator Operator { get; set; }
        public bool Resolved { get; set; }
        public bool ResolvedValue { get; set; }

        public LogicalOperator LogicalOperator { get; set; }

        public FilterGroup(string name)
        {
            Name = name;
            FilterGroups = new List<FilterGroup>();
        }

        public static FilterGroup Parse(XElement element)
        {
            FilterGroup rule = new FilterGroup("");
            rule.Name = element.Attribute("Name").Value;
            rule.StartIndex = int.Parse(element.Attribute("StartIndex").Value);
            rule.StopIndex = int.Parse(element.Attribute("StopIndex").Value);
            // Resolved and ResolvedValue are optional and stay false when absent. Name,
            // StartIndex, StopIndex and LogicalOperator are required, and LogicalOperator is
            // matched ignoring case.
            if(element.Attribute("Resolved") != null)
                rule.Resolved = bool.Parse(element.Attribute("Resolved").Value);
            if(element.Attribute("ResolvedValue") != null)
                rule.ResolvedValue = bool.Parse(element.Attribute("ResolvedValue").Value);
            rule.LogicalOperator = (LogicalOperator)Enum.Parse(typeof(LogicalOperator), element.Attribute("LogicalOperator").Value.ToString(), true);
            return rule;
            //no need to parse rules as they are contained in the Resolved value.
        }

        public XElement ToXElement()
        {
            XElement element = new XElement("FilterGroup");
            var name = new XAttribute("Name", Name);
            element.Add(name);
            var startIndex = new XAttribute("StartIndex", StartIndex);
            element.Add(startIndex);
            var stopIndex = new XAttribute("StopIndex", StopIndex);
            element.Add(stopIndex);
            var logicalOperator = new XAttribute("LogicalOperator", LogicalOperator.ToString());
            element.Add(logicalOperator);

            return element;
        }
        public override string ToString()
        {
            return Name;
        }
        public IResolvable Resolve()
        {
            Resolving = true;
            return _resolver.ResolveFilterGroup(this);
        }
        /// <summary>
        /// The parameterless overload uses this group's own Resolver, built with no source values.
        /// This overload uses the caller's resolver instead. Both set Resolving before delegating.
        /// </summary>
        public IResolvable Resolve(Resolver resolver)
        {
            Resolving = true;
            return resolver.ResolveFilterGroup(this);
        }
    }
}
