using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Design.Upgrading
{
    /// <summary>
    /// The changes DefinitionUpdater applies to each item of a definition's rules; each is given the item and Context.
    /// </summary>
    internal class UpdateDefinition<T>
    {
        internal T Context { get; set; }
        internal System.Action<Event, T> ForEvent { get; set; }
        internal System.Action<Condition, T> ForCondition { get; set; }
        internal System.Action<Action, T> ForAction { get; set; }
        internal System.Action<Mapping, T> ForParameter { get; set; }
        internal System.Action<Mapping, T> ForResult { get; set; }
        internal System.Action<SourceMapping, T> ForSourceMapping { get; set; }
        internal System.Action<PropertyExpression, T> ForPropertyExpression { get; set; }
    }
}
