/*
 * Composite value-type keys of two or three comparable parts, ordered part by part with each part
 * type's default Comparer. Compare, CompareTo and Equals all use the same comparers, so two keys
 * are equal exactly when Compare returns 0. GetHashCode mixes the parts' own hash codes with
 * shifts, and ToString joins the parts with commas.
 */
namespace SourceCode.Forms.AppFramework
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Double composite key, to identify a single object.
  /// </summary>
  internal struct Key<T1, T2> : IComparable<Key<T1, T2>> where T1 : IComparable<T1> where T2 : IComparable<T2>
  {
    /// <summary>
    /// The comparers are static, so each closed generic type, such as Key&lt;int, string&gt;, gets
    /// its own pair, set once by the static constructor.
    /// </summary>
    private static Comparer<T1> PrimaryComparer;
    private static Comparer<T2> SecondaryComparer;

    static Key()
    {
      PrimaryComparer = Comparer<T1>.Default;
      SecondaryComparer = Comparer<T2>.Default;
    }

    public Key(T1 primary, T2 secondary)
    {
      Primary = primary;
      Secondary = secondary;
    }

    /// <summary>Gets or Sets the primary key information.</summary>
    public T1 Primary;
    /// <summary>Gets or Sets the secondary key information.</summary>
    public T2 Secondary;

    /// <summary>Compares to key values.</summary>
    public int CompareTo(Key<T1, T2> other)
    {
      return Compare(this, other);
    }

    /// <summary>
    /// The order is lexicographic. For example, (1,"b") against (2,"a") is decided by the primary
    /// part alone, while (1,"a") against (1,"b") ties on 1 and falls through to the secondary part.
    /// </summary>
    public static int Compare(Key<T1, T2> x, Key<T1, T2> y)
    {
      // compare the first key piece.
      var value1CompareResult = PrimaryComparer.Compare(x.Primary, y.Primary);
      if (value1CompareResult != 0)
      {
        return value1CompareResult;
      }

      // return result of second key piece
      return SecondaryComparer.Compare(x.Secondary, y.Secondary);
    }

    /// <summary>
    /// An object that is not a boxed Key&lt;T1, T2&gt; of the same type arguments, including null,
    /// gives false before any cast is attempted.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is Key<T1, T2> && Equals((Key<T1, T2>) obj);
    }

    public bool Equals(Key<T1, T2> other)
    {
      return PrimaryComparer.Compare(Primary, other.Primary) == 0 &&
             SecondaryComparer.Compare(Secondary, other.Secondary) == 0;
    }

    public override int GetHashCode()
    {
      // A null part hashes as 0. With both parts null the result is 0 - (0 ^ (-1 << 10)) = 0 -
      // (-1024) = 1024.
      int primaryHashCode = Primary == null ? 0 : Primary.GetHashCode();
      int secondaryHashCode = Secondary == null ? 0 : Secondary.GetHashCode();
      // The two parts are shifted and combined differently, so swapping primary and secondary
      // generally changes the hash.
      return (primaryHashCode ^ (secondaryHashCode << 22)) - (secondaryHashCode ^ (~primaryHashCode << 10));
    }

    /// <summary>
    /// A null part prints as "(null)". For example, Key(3, null) gives "3,(null)".
    /// </summary>
    public override string ToString()
    {
      return (Primary == null ? "(null)" : Primary.ToString()) + "," +
             (Secondary == null ? "(null)" : Secondary.ToString());
    }
  }

  /// <summary>
  /// Triple composite key, to identify a single object.
  /// </summary>
  internal struct Key<T1, T2, T3> : IComparable<Key<T1, T2, T3>> where T1 : IComparable<T1> where T2 : IComparable<T2> where T3 : IComparable<T3>
  {
    private static Comparer<T1> PrimaryComparer;
    private static Comparer<T2> SecondaryComparer;
    private static Comparer<T3> TertiaryComparer;

    static Key()
    {
      PrimaryComparer = Comparer<T1>.Default;
      SecondaryComparer = Comparer<T2>.Default;
      TertiaryComparer = Comparer<T3>.Default;
    }

    public Key(T1 primary, T2 secondary, T3 tertiary)
    {
      Primary = primary;
      Secondary = secondary;
      Tertiary = tertiary;
    }

    /// <summary>Gets or Sets the primary key information.</summary>
    public T1 Primary;
    /// <summary>Gets or Sets the secondary key information.</summary>
    public T2 Secondary;
    /// <summary>Gets or Sets the tertiary key information.</summary>
    public T3 Tertiary;

    /// <summary>Compares two key values</summary>
    public int CompareTo(Key<T1, T2, T3> other)
    {
      return Compare(this, other);
    }

    /// <summary>
    /// The parts are compared primary, then secondary, then tertiary, and the first non-zero result
    /// is returned. (1,2,9) sorts before (1,3,0) because the secondary part decides.
    /// </summary>
    public static int Compare(Key<T1, T2, T3> x, Key<T1, T2, T3> y)
    {
      // compare the first key piece.
      var primaryCompareResult = PrimaryComparer.Compare(x.Primary, y.Primary);
      if (primaryCompareResult != 0)
      {
        return primaryCompareResult;
      }

      // compare the second key piece.
      var secondaryCompareResult = SecondaryComparer.Compare(x.Secondary, y.Secondary);
      if (secondaryCompareResult != 0)
      {
        return secondaryCompareResult;
      }

      // return result of 3rd comparison
      return TertiaryComparer.Compare(x.Tertiary, y.Tertiary);
    }

    /// <summary>
    /// Anything other than a boxed Key&lt;T1, T2, T3&gt;, including null, returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is Key<T1, T2, T3> && Equals((Key<T1, T2, T3>) obj);
    }

    /// <summary>
    /// This matches Compare: the keys are equal only when all three comparer results are 0.
    /// </summary>
    public bool Equals(Key<T1, T2, T3> other)
    {
      return PrimaryComparer.Compare(Primary, other.Primary) == 0 &&
             SecondaryComparer.Compare(Secondary, other.Secondary) == 0 &&
             TertiaryComparer.Compare(Tertiary, other.Tertiary) == 0;
    }

    public override int GetHashCode()
    {
      // Null parts contribute 0. With all three parts null the result is 0.
      int primaryHashCode = Primary == null ? 0 : Primary.GetHashCode();
      int secondaryHashCode = Secondary == null ? 0 : Secondary.GetHashCode();
      int tertiaryHashCode = Tertiary == null ? 0 : Tertiary.GetHashCode();
      // For example, with primary hash 1 and the other two hashes 0, the result is (1 ^ 0) + (0 ^
      // 65536) + (0 ^ 0) = 65537.
      return (primaryHashCode ^ (secondaryHashCode << 8)) + (tertiaryHashCode ^ (primaryHashCode << 16)) + (secondaryHashCode ^ (tertiaryHashCode << 24));
    }

    /// <summary>
    /// The parts are joined by commas, with null shown as "(null)". For example, Key(1, "a", 2)
    /// gives "1,a,2".
    /// </summary>
    public override string ToString()
    {
      return (Primary == null ? "(null)" : Primary.ToString()) + "," +
             (Secondary == null ? "(null)" : Secondary.ToString()) + "," +
             (Tertiary == null ? "(null)" : Tertiary.ToString());
    }
  }
}
