using System;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Host.V1.Models;

/// <summary>
/// Represents a script identifier with its environment and script IDs
/// </summary>
[System.Diagnostics.DebuggerDisplay("{EnvironmentId} {ScriptId}")]
public class ScriptIdentifier : IEquatable<ScriptIdentifier>, IScriptContext
{
    /// <summary>
    /// Creates a new script identifier
    /// </summary>
    /// <param name="environmentId">The environment identifier</param>
    /// <param name="scriptId">The script identifier</param>
    public ScriptIdentifier(Guid environmentId, Guid scriptId)
    {
        EnvironmentId = environmentId;
        ScriptId = scriptId;
    }

    /// <summary>
    /// Gets or sets the environment identifier
    /// </summary>
    public Guid EnvironmentId { get; set; }

    /// <summary>
    /// Gets the correlation Id
    /// </summary>
    public Guid CorrelationId { get => Guid.Empty; set => throw new NotSupportedException(); }

    /// <summary>
    /// Gets or sets the script identifier
    /// </summary>
    public Guid ScriptId { get; set; }

    /// <summary>
    /// Deconstructs the identifier into its environment and script IDs
    /// </summary>
    /// <param name="environmentId">The environment identifier</param>
    /// <param name="scriptId">The script identifier</param>
    public void Deconstruct(out Guid environmentId, out Guid scriptId)
    {
        environmentId = EnvironmentId;
        scriptId = ScriptId;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        ScriptIdentifier other = obj as ScriptIdentifier;
        // Casting to object makes this a plain reference null check instead of a call to the
        // overloaded ==.
        return (object)other != null && Equals(other);
    }

    /// <inheritdoc />
    public bool Equals([System.Diagnostics.CodeAnalysis.AllowNull] ScriptIdentifier other)
    {
        if (other is null)
        {
            return false;
        }

        // Both ids must match; CorrelationId takes no part in equality.
        if (EnvironmentId.Equals(other.EnvironmentId))
        {
            return ScriptId.Equals(other.ScriptId);
        }

        return false;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Uses the same two ids as Equals, so equal identifiers hash alike. Changing either
        // settable id while the instance is a dictionary or set key strands the entry.
        return HashCode.Combine(EnvironmentId, ScriptId);
    }

    /// <summary>
    /// Determines whether two identifiers are equal
    /// </summary>
    public static bool operator ==(ScriptIdentifier left, ScriptIdentifier right)
    {
        // Two nulls are equal and null never equals an instance. A non-null left hands a null
        // right to Equals, which returns false.
        if (left is null)
        {
            return right is null;
        }

        return left.Equals(right);
    }

    /// <summary>
    /// Determines whether two identifiers differ
    /// </summary>
    public static bool operator !=(ScriptIdentifier left, ScriptIdentifier right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{EnvironmentId} {ScriptId}";
    }
}
