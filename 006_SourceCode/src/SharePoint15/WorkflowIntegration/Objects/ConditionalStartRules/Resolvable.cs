/*
 * An IResolvable whose result is whatever Resolved and ResolvedValue already hold. This lets a
 * known outcome stand in any list of IResolvable items that gets resolved together.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// These are nice to have to resolve the top level condition items
    /// </summary>
    public class Resolvable : IResolvable, IXmlParseable
    {
        public int Order { get; set; }

        /// <summary>
        /// FilterGroups starts as an empty list rather than null.
        /// </summary>
        public Resolvable(string name)
        {
            Name = name;
            FilterGroups = new List<FilterGroup>();
        }

        public string Name { get; set; }

        public bool Resolved { get; set; }

        public bool ResolvedValue { get; set; }

        public List<FilterGroup> FilterGroups { get; set; }

        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Both overloads return this instance unchanged and ignore any resolver, so setting
        /// ResolvedValue beforehand fixes the result.
        /// </summary>
        public IResolvable Resolve()
        {
            return this;
        }
        public IResolvable Resolve(Resolver resolver)
        {
            return this;
        }
        public object Value { get; set; }

        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Writes Resolved and LogicalOperator as attributes but ResolvedValue as a child element.
        /// Name, Order and Value are not written.
        /// </summary>
        public XElement ToXElement()
        {
            XElement element = new XElement("Resolvable");
            var resolvedAttribute = new XAttribute("Resolved", Resolved);
            element.Add(resolvedAttribute);
            var logicalOperator = new XAttribute("LogicalOperator", LogicalOperator.ToString());
            element.Add(logicalOperator);
            var resolvedValue = new XElement("ResolvedValue", ResolvedValue);
            element.Add(resolvedValue);
            return element;
        }
    }
}
