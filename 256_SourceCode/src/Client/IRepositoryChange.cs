/*
 * Describes one pending change to a repository item: the expression and member changed, the old
 * and new values, an Apply action and a priority.
 */
using System;
using System.Linq.Expressions;

namespace SourceCode.Client
{
    public interface IRepositoryChange
    {
        Expression Expression { get; }
        string MemberDescription { get; }
        object TargetObject { get; }
        object NewValue { get; }
        object OldValue { get; }
        Action<object> Apply { get; }
        int Priority { get; }
    }

    public interface IRepositoryChange<TItem> : IRepositoryChange
    {
        /// <summary>
        /// Hides the object-typed members with strongly typed ones; code holding only the base
        /// interface still sees the object forms.
        /// </summary>
        new TItem TargetObject { get; }
        new Action<TItem> Apply { get; }
    }
}
