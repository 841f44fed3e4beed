/*
 * A plain IResolvable that serves as a leaf or as the merged result of two items. Both Resolve
 * overloads return the instance itself, so its Resolved and ResolvedValue are whatever was set on
 * it.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
  public class Resolvable : IResolvable, IXmlParseable
  {
    public int Order { get; set; }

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
    /// Writes only Resolved, LogicalOperator and ResolvedValue; Name, Order, Value and FilterGroups
    /// are left out of the XML.
    /// </summary>
    public XElement ToXElement()
    {
      XElement xElement = new XElement("Resolvable");
      xElement.Add(new XAttribute("Resolved", Resolved));
      xElement.Add(new XAttribute("LogicalOperator", LogicalOperator.ToString()));
      xElement.Add(new XElement("ResolvedValue", ResolvedValue));
      return xElement;
    }
  }
}
