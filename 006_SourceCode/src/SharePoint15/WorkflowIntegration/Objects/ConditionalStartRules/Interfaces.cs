using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Interface for Conditional Start
    /// </summary>
    public interface IConditionElement
    {
        /// <summary>
        /// Key and Value are used only when Source is not a SharePointField, as a constant operand.
        /// </summary>
        string Key { get; set; }
        object Value { get; set; }
        IXmlParseable Source { get; set; }
    }

    public interface IConditionalStartRule
    {
        bool RequiresSync { get; set; }
        bool OverrideRequiresSync { get; set; }
        string Name{get;set;}
        int EventType { get; set; }
        List<IResolvable> Filters { get; set; }
        List<IResolvable> Groups { get; set; }
        XElement ToXElement();
        /// <summary>
        /// sourceValues maps field internal names, and "&lt;name&gt;_Value" for lookups, to
        /// BeforeAfterProperty values.
        /// </summary>
        bool Resolve(Dictionary<string,object> sourceValues);
        void PopulateGroupWithItems(FilterGroup group);
        string GenerateTitle(string beforePropertyText);
    }

    public interface IResolvable
    {
        string Name { get; set; }
        List<FilterGroup> FilterGroups { get; set; }
        bool Resolved { get; set; }
        bool ResolvedValue { get; set; }
        /// <summary>
        /// Joins this item to the next one in its list; the last item's operator is carried onto
        /// the combined result.
        /// </summary>
        LogicalOperator LogicalOperator { get; set; }
        IResolvable Resolve();
        IResolvable Resolve(Resolver resolver);
    }

    /// <summary>
    /// Class that implements this interface should be parsable to XML
    /// </summary>
    public interface IXmlParseable
    {
        XElement ToXElement();
    }

    public enum Operator
    { 
        None,
        Changed,
        Equals,
        NotEqualTo,
        LessThan,
        GreaterThan,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo,
        Contains,
        StartsWith,
        EndsWith,
        IsEmpty,
        IsNotEmpty,
        /// <summary>
        /// NotIsNull, IsNull and None are matched by neither comparer, so they always evaluate
        /// false.
        /// </summary>
        NotIsNull,
        IsNull,
    }

    /// <summary>
    /// used by FilterGroup and FilterLine to be able to set the LogicalOperator associated to the object
    /// </summary>
    public enum LogicalOperator
    { 
        /// <summary>
        /// None must not be used as the operator between two items; evaluating it throws.
        /// </summary>
        None,
        And,
        Or
    }
}
