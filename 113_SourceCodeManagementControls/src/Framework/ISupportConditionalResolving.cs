/*
 * Reports whether conflict resolving is turned on for the implementer.
 */
namespace SourceCode.Management.Controls.Framework
{
    public interface ISupportConditionalResolving
    {
        bool IsConflictResolvingEnabled { get; }
    }
}
