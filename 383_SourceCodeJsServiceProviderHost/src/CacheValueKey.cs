/*
 * Composite cache key that pairs an environment id with a key value, compared without regard to
 * case when the key is a string. Equality and hashing agree, so two keys whose string parts differ
 * only in letter case are equal and hash alike.
 */
namespace SourceCode.JsServiceProvider.Host;

internal readonly struct CacheValueKey<T>
{
    public Guid EnvironmentId { get; }

    public T Key { get; }

    public CacheValueKey(Guid environmentId, T key)
    {
        // An empty Guid is rejected, and so is a null key; a value-type key can never fail the
        // second check.
        if (environmentId == Guid.Empty) throw new ArgumentNullException(nameof(environmentId));
        if (key == null) throw new ArgumentNullException(nameof(key));

        EnvironmentId = environmentId;
        Key = key;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
        {
            return false;
        }

        return Equals((CacheValueKey<T>)obj);
    }

    private bool Equals(CacheValueKey<T> compareTo) =>
        EnvironmentId == compareTo.EnvironmentId && StringComparer.OrdinalIgnoreCase.Equals(Key, compareTo.Key);

    public override int GetHashCode()
    {
        var hashKey = new HashCode();

        if (Key is string keyText)
        {
            hashKey.Add(keyText, StringComparer.OrdinalIgnoreCase);
        }
        else
        {
            hashKey.Add(Key);
        }
        hashKey.Add(EnvironmentId.ToString(), StringComparer.OrdinalIgnoreCase);
        return hashKey.ToHashCode();
    }
}
