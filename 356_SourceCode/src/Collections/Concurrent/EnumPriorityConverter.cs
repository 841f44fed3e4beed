/*
 * Converts priorities to and from non-negative integers. The enum converter uses each member's
 * underlying value, and the integral converter passes ints through after a range check against a
 * fixed maximum.
 */
using System;
using System.Linq;

namespace SourceCode.Collections.Concurrent
{
  public sealed class EnumPriorityConverter<T> : IPriorityConverter<T> 
    where T : struct, IComparable, IFormattable, IConvertible
  {
    static readonly EnumPriorityConverter<T> _default = new EnumPriorityConverter<T>();
    public static EnumPriorityConverter<T> Default { get { return _default; } }
    public int MaximumPriority { get; private set; }

    private EnumPriorityConverter()
    {
      // Computed once for the shared Default instance as the largest underlying value; for an enum
      // { Low = 0, High = 5 } it is 5.
      MaximumPriority = Enum.GetValues(typeof(T)).Cast<T>().Select(x => x.ToInt32(null)).Max();
    }

    public int ConvertFromPriority(T priority)
    {
        return priority.ToInt32(null);
    }

    public T ConvertToPriority(int integral)
    {
      if (integral > MaximumPriority || integral < 0)
        throw new ArgumentOutOfRangeException("integral");

      // Enum.ToObject accepts any value in range, so with that enum 3 yields a T of value 3 even
      // though no member has that value.
      return (T)Enum.ToObject(typeof(T), integral);
    }
  }

  public sealed class IntegralPriorityConverter : IPriorityConverter<int>
  {
    public int MaximumPriority { get; private set; }
    public IntegralPriorityConverter(int maximumPriority)
    {
      MaximumPriority = maximumPriority;
    }

    public int ConvertFromPriority(int priority)
    {
      if (priority > MaximumPriority || priority < 0)
        throw new ArgumentOutOfRangeException("priority");

      return priority;
    }

    public int ConvertToPriority(int integral)
    {
      if (integral > MaximumPriority || integral < 0)
        throw new ArgumentOutOfRangeException("integral");

      return integral;
    }
  }
}
