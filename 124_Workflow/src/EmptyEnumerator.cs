using System.Collections;

/// <summary>
/// Enumerator over an empty collection.
/// </summary>
internal class EmptyEnumerator : IEnumerator
{
    /// <summary>
    /// Current
    /// </summary>
    public virtual object Current => null;

	/// <summary>
    /// Move to next object
    /// </summary>
	public virtual bool MoveNext()
    {
        // Always false, so Current is never valid and the collection acts as empty.
        return false;
	}

    /// <summary>
    /// Reset counter
    /// </summary>
	public virtual void Reset()
	{
	}
}
