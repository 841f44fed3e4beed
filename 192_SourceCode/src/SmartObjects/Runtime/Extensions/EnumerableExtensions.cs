namespace SourceCode.SmartObjects.Runtime.Extensions
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>Static methods and extensions for working with <see cref="IEnumerable{T}"/>.</summary>
  public static class EnumerableExtensions
  {
    /// <summary>Returns an <see cref="IEnumerable{T}"/> or an empty <see cref="IEnumerable{T}"/> if the source is null.</summary>
    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();
  }
}
