namespace SourceCode.Client;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

/// <summary>Represents a pending change to its <see cref="TargetObject"/> that could be stored in a trackable repository.</summary>
/// <typeparam name="TItem">The type of the target object to apply the change.</typeparam>
public sealed class RepositoryChange<TItem> : IRepositoryChange<TItem>
{
    private readonly TItem _targetObject;
    private readonly Action<TItem> _apply;
    private Action<object> _nonGenericApply;
    private readonly Expression _expression;
    private readonly object _newValue;
    private readonly object _oldValue;
    private string _memberDescription;
    private readonly int _priority;

    /// <summary>Getes the instance of the object that could be changed.</summary>
    /// <value>The object to change.</value>
    public TItem TargetObject => _targetObject;
    object IRepositoryChange.TargetObject => _targetObject;

    /// <summary>A delegate that will apply the change when invoked. <typeparamref name="TItem"/>'s member must be assigned this delegate's parameter's value.</summary>
    /// <example>
    /// Given instance <code>oInst</code>, <code>nValue</code> and <code>fApply = x => { oInst.Value = x; }</code>, apply the value by invoking <code>fApply(nValue)</code>.
    /// </example>
    public Action<TItem> Apply => _apply;
    /// <summary>
    /// The non-generic delegate is built once and cached; the cast to TItem throws
    /// InvalidCastException if an object of another type is passed in.
    /// </summary>
    Action<object> IRepositoryChange.Apply => _nonGenericApply ?? (_nonGenericApply = x => _apply((TItem)x));

    /// <summary>The expression representing the setter of this particular change.</summary>
    public Expression Expression => _expression;

    /// <summary>Gets the value this change will set once applied.</summary>
    /// <value>The new value.</value>
    public object NewValue => _newValue;

    /// <summary>Gets the value currently set.</summary>
    /// <value>The old value.</value>
    public object OldValue => _oldValue;

    /// <summary>Gets a textual description of the member being changed. The description is a text based representation of <see cref="Expression" />.</summary>
    public string MemberDescription => _memberDescription ?? (_memberDescription = GetMemberDescription());

    /// <summary>The priority for the underlying repository driver</summary>
    public int Priority => _priority;

    /// <summary>
    /// Initializes a new instance of the <see cref="RepositoryChange&lt;TItem&gt;" /> class.
    /// </summary>
    /// <param name="targetObject">The target object to apply the change upon.</param>
    /// <param name="applyExpression">An <see cref="System.Linq.Expressions.Expression" /> representing the setter to use to apply this
    /// change.</param>
    /// <param name="apply">A delegate to invoke to apply this change.</param>
    /// <param name="oldValue">The value that will be overwritten; may be <code>null</code>.</param>
    /// <param name="newValue">The value that will be set; may be <code>null</code>.</param>
    /// <param name="priority">Higher priority will result in execution being ordered according to priority (highest to lowest.)
    /// <see cref="IRepositoryDriver"/> implementations might enforce restrictions through <see cref="IRepositoryDriver.CanAccess" /> to
    /// prohibit processing changes based on current repository status.</param>
    /// <exception cref="ArgumentNullException"><paramref name="targetObject"/>, <paramref name="applyExpression"/> or <paramref name="apply"/> is <code>null</code>.</exception>
    public RepositoryChange([NotNull] TItem targetObject, [NotNull] Expression<Func<TItem, object>> applyExpression, [NotNull] Action<TItem> apply, object oldValue, object newValue, int priority = 0)
    {
        // The three checks use "is null" rather than "== null", so a TItem that overloads equality
        // cannot skip them.
        if (targetObject is null)
            throw new ArgumentNullException(nameof(targetObject));
        if (applyExpression is null)
            throw new ArgumentNullException(nameof(applyExpression));
        if (apply is null)
            throw new ArgumentNullException(nameof(apply));

        _targetObject = targetObject;
        _expression = applyExpression;
        _apply = apply;
        // Old and new values are kept as object; null is allowed for both and a value type is
        // boxed.
        _oldValue = oldValue;
        _newValue = newValue;
        // Priority defaults to 0; a higher value means the change is applied earlier.
        _priority = priority;
    }

    /// <summary>
    /// The description is built on first read of MemberDescription and cached, so later reads do
    /// not walk the expression again.
    /// </summary>
    private string GetMemberDescription()
    {
        var expression = _expression;
        // Reducible nodes are reduced until none remain, so the string reflects the final form of
        // the tree.
        while (expression.CanReduce)
            expression = expression.ReduceAndCheck();
        // Lambda wrappers are peeled off, so "x => x.Priority" is described as "x.Priority" with
        // no parameter list.
        while (expression.NodeType == ExpressionType.Lambda)
            expression = ((LambdaExpression)expression).Body;

        var sb = new ExpressionStringBuilder();
        sb.Visit(expression);
        return sb.ToString();
    }
}
