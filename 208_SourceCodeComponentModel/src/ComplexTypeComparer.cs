using System;
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
  /// <summary>
  /// Compares one <see cref="ComplexType"/> to another.
  /// </summary>
  public class ComplexTypeComparer : IEqualityComparer<ComplexType>, IComparer<ComplexType>
  {
    /// <summary>
    /// Gets the default comparer to use.
    /// </summary>
    public static readonly ComplexTypeComparer Default =
      new ComplexTypeComparer(
        (x, y) =>
          !String.Equals(x.Name, y.Name) ||
          !String.Equals(x.Namespace, y.Namespace) ||
          !String.Equals(x.BaseType.Name, y.BaseType.Name) ||
          !String.Equals(x.BaseType.Namespace, y.BaseType.Namespace) ? false : true,
        x =>
          AdvancedMath.CombineHashCodes(
            StringComparer.Ordinal.GetHashCode(x.Name) ^
            StringComparer.Ordinal.GetHashCode(x.Namespace) ^
            StringComparer.Ordinal.GetHashCode(x.BaseType.Name) ^
            StringComparer.Ordinal.GetHashCode(x.BaseType.Namespace)),
        (x, y) =>
        {
          // Orders by name, then namespace, then base name, then base namespace, matching the
          // fields Equals uses.
          var compare = StringComparer.Ordinal.Compare(x.Name, y.Name);

          if (compare == 0)
          {
            compare = StringComparer.Ordinal.Compare(x.Namespace, y.Namespace);

            if (compare == 0)
            {
              compare = StringComparer.Ordinal.Compare(x.BaseType.Name, y.BaseType.Name);

              if (compare == 0)
                compare = StringComparer.Ordinal.Compare(x.BaseType.Namespace, y.BaseType.Namespace);
            }
          }

          return compare;
        });

    private Func<ComplexType, ComplexType, Boolean> _equalityComparer;
    private Func<ComplexType, Int32> _hashCode;
    private Func<ComplexType, ComplexType, Int32> _comparer;

    private ComplexTypeComparer(
      Func<ComplexType, ComplexType, Boolean> eq,
      Func<ComplexType, Int32> hc,
      Func<ComplexType, ComplexType, Int32> cmp)
    {
      _equalityComparer = eq;
      _hashCode = hc;
      _comparer = cmp;
    }

    /// <summary>
    /// Returns whether the supplied objects are equal.
    /// </summary>
    /// <param name="x">The first object.</param>
    /// <param name="y">The second object.</param>
    /// <returns>Whether the supplied objects are equal.</returns>
    public Boolean Equals(ComplexType x, ComplexType y)
    {
      return _equalityComparer(x, y);
    }

    /// <summary>
    /// Returns the hash code for a object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>The hash code of the object.</returns>
    public Int32 GetHashCode(ComplexType obj)
    {
      return _hashCode(obj);
    }

    /// <summary>
    /// Returns whether x is less than, equal to or greater than y.
    /// </summary>
    /// <param name="x">The first object.</param>
    /// <param name="y">The second object.</param>
    public Int32 Compare(ComplexType x, ComplexType y)
    {
      return _comparer(x, y);
    }
  }
}
