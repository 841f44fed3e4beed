/*
 * Applies a binary Operation to two boxed values of possibly different types and returns the boxed
 * result, or null when the pair cannot be handled. Evaluate is the entry point. It rejects nulls,
 * then brings both values to a common type and hands them to Combine. A same type is kept; a
 * numeric left side widens both sides to double; a DateTime or date string beside a TimeSpan
 * becomes a time of day; otherwise the right side is converted to the left side's type. Combine
 * picks a typed Apply overload from the runtime types of both values and passes any pairing it
 * does not list to TryReflectiveOperation. Each Apply returns null for operations that have no
 * meaning for its pair, and callers treat that null as "no result" rather than as an error.
 */
using System;
using System.Text.RegularExpressions;



namespace SourceCode.Workflow.Data.Resolvers
{
	internal static class GenericOperations
	{
		/// <summary>
		/// The order of attempts matters. A same-type pair goes straight to Combine outside any
		/// try, so its exceptions reach the caller, for example DivideByZeroException from an int
		/// divided by an int zero. Every later conversion step runs inside a try and turns most
		/// failures into null. Example: Evaluate(7, 2, Divide) with two ints gives 3, but
		/// Evaluate(7, 2L, Divide) takes the double path and gives 3.5.
		/// </summary>
		public static object Evaluate(object a, object b, Operation op)
		{
			// A null on either side short-circuits every operation, EqualTo and NotEqualTo
			// included, so two nulls are not reported as equal; the caller gets null instead of a
			// bool.
			if (a == null || b == null)
			{
				return null;
			}

			// The test is exact runtime type equality, so a boxed int beside a boxed long counts
			// as a mismatch and falls into the conversion steps below. Same-type pairs of types
			// Combine does not list, such as two DateTimes, reach the reflective path from here.
			if (a.GetType() == b.GetType())
			{
				return Combine(a, b, op);
			}

			// special numeric casting
			try
			{
				// Only the left value is tested. Once it is numeric this block always leaves the
				// method, with a result, a null or the thrown mismatch exception, so the TimeSpan
				// and fallback steps below run only when a is not a number. Example: a = 5 (int),
				// b = "2.5" both become double, b being parsed with the current culture, and Add
				// gives 7.5.
				if (IsNumberType(a))
				{
					// Widening to double means results from this path are doubles even when both
					// inputs were integers. Very large long or decimal values may lose digits, and
					// a bool on the right becomes 1.0 or 0.0.
					return Combine(Convert.ChangeType(a, typeof(double)), Convert.ChangeType(b, typeof(double)), op);
				}
			}
			catch (InvalidCastException)
			{
				// Raised when b has no conversion to double at all, such as a DateTime or TimeSpan
				// beside a number. Unlike the other failures this one surfaces as an exception,
				// whose message joins two resource strings and names both runtime types.
				// FormatException and OverflowException from parsing b are not
				// InvalidCastException and go to the next catch.
				throw new Exception(SourceCode.Workflow.Data.Resolvers.Properties.Resources.TypeMismatchExceptionMessage + " " + String.Format(SourceCode.Workflow.Data.Resolvers.Properties.Resources.ComparisonExpressionInvalidCastExceptionMessage, a.GetType().ToString(), b.GetType().ToString()));
			}
			catch
			{
				// Any other failure here, typically a FormatException for a right-hand string that
				// is not a number (5 beside "abc"), ends the evaluation with null rather than an
				// exception.
				return null;
			}

			//special timespan and datetime casting
			try
			{
				// Reached only when a is not numeric. A DateTime, or a string that DateTime.Parse
				// accepts, standing beside a TimeSpan is reduced to its time of day so that both
				// sides become TimeSpans. If neither inner branch applies, as with a TimeSpan
				// beside a bool, control falls through to the general conversion below.
				if (a.GetType() == typeof(TimeSpan) || b.GetType() == typeof(TimeSpan))
				{
					if (a.GetType() == typeof(string))
					{
						// a is already a string here, so ToString returns it unchanged.
						// DateTime.Parse follows the current culture, and a time-only text such as
						// "09:15" yields 09:15 on the current date, whose date part is discarded
						// next. An unparsable text throws FormatException, which the catch below
						// turns into null.
						a = DateTime.Parse(a.ToString());
					}

					if ((b.GetType() == typeof(string)))
					{
						b = DateTime.Parse(b.ToString());
					}

					// Because the outer test requires a TimeSpan on one side, a DateTime a here
					// always faces a TimeSpan b.
					if (a.GetType() == typeof(DateTime))
					{
						DateTime date = (DateTime)a;
						TimeSpan t = new TimeSpan(date.Ticks);
						// new TimeSpan(date.Ticks) is the interval from DateTime.MinValue;
						// subtracting its t.Days whole days leaves the part under one day, the
						// time of day. Example: a value at 14:30:15 gives t = N days 14:30:15 and
						// passes 14:30:15 on, so GreaterThan against a TimeSpan b of 12:00 yields
						// true.
						return Combine(t.Subtract(new TimeSpan(t.Days, 0, 0, 0)), b, op);
					}

					// Mirror case: b is the DateTime, either given or parsed, and a must be the
					// TimeSpan, since a DateTime a would already have returned above.
					if (b.GetType() == typeof(DateTime))
					{
						DateTime date = (DateTime)b;
						TimeSpan t = new TimeSpan(date.Ticks);

						// Ticks of a DateTime are never negative and t.Days counts only complete
						// days, so t2 always lies between zero and just under 24 hours.
						TimeSpan t2 = t.Subtract(new TimeSpan(t.Days, 0, 0, 0));

						return Combine(a, t2, op);
					}
				}
			}
			catch
			{
				// Catches the FormatException from DateTime.Parse as well as anything Combine
				// throws on this path, such as an OverflowException when adding two TimeSpans, and
				// reports null.
				return null;
			}

			try
			{
				// Last resort: Convert.ChangeType turns b into a's runtime type, so the left
				// operand decides the type of the comparison. Examples: a = "10", b = 9 becomes
				// "10" against "9", and LessThan is true because strings order character by
				// character. a = true, b = "False" becomes true against false. a = TimeSpan, b = 5
				// has no conversion, throws and yields null.
				return Combine(a, Convert.ChangeType(b, a.GetType()), op);
			}
			catch
			{
				// Covers InvalidCastException for pairs with no conversion, FormatException for
				// unparsable strings and OverflowException when b does not fit a's type, for
				// example 300 beside a byte.
				return null;
			}
		}

		/// <summary>
		/// Convert.GetTypeCode reports TypeCode.Object for values that are not IConvertible, so
		/// such values never count as numbers. Char, Boolean, String and DateTime are excluded as
		/// well, so a char left operand goes on to the later steps in Evaluate. The null check
		/// serves direct callers; Evaluate has already rejected null.
		/// </summary>
		static bool IsNumberType(object obj)
		{
			if (obj == null) return false;
			switch (Convert.GetTypeCode(obj))
			{
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.SByte:
				case TypeCode.Single:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Double:
				case TypeCode.Decimal:
					// The eleven codes cover all signed and unsigned integer widths plus Single,
					// Double and Decimal. SByte and the unsigned types have no Apply overloads, so
					// a same-type pair of them goes from Combine to the reflective path, while a
					// mixed pair with any of them on the left is widened to double in Evaluate.
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// some datatypes that we support are not irregular enough for an operator to work (bool => must be "true" rather than "True")
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		static object StringPrep(object val)
		{
			// A boxed bool is rendered in lower case; every other value, null included, is
			// returned unchanged. Example: true becomes "true", while a boxed 5 stays the boxed 5.
			if (val is bool)
			{
				return (bool) val ? "true" : "false";
			}

			return val;
		}

		/// <summary>
		/// \A anchors only the start of the text; IsCompleteMatch adds the end check. At least one
		/// digit is required on each side of the dot, with an optional sign, so "-1.5" matches
		/// while "1." and ".5" do not.
		/// </summary>
		private static Regex _regexFloat = new Regex(@"\A(\+|\-)?[0-9]+\.[0-9]+", RegexOptions.Compiled);
		/// <summary>
		/// No sign is allowed, so "-5" fails here, and since it has no dot it also fails the float
		/// pattern.
		/// </summary>
		private static Regex _regexInteger = new Regex(@"\A[0-9]+", RegexOptions.Compiled);
		/// <summary>
		/// Applied to lower-cased text, so "TRUE" and "False" qualify too.
		/// </summary>
		private static Regex _regexBool = new Regex(@"\A(true|false)", RegexOptions.Compiled);

		/// <summary>
		/// The patterns are tried in a fixed order, bool, then decimal, then long, and the first
		/// whole-string match wins. Examples: "True" gives true, "3.25" gives 3.25m, "42" gives
		/// 42L, and "42abc" or "-7" give null. s must not be null, because ToLower is called on it
		/// before any check.
		/// </summary>
		static object TryAuto(string s)
		{
			if (IsCompleteMatch(s.ToLower(), _regexBool))
			{
				// The comparison runs on s.ToLower(), which uses the current culture, so
				// mixed-case spellings such as "tRuE" also give true.
				return s.ToLower() == "true";
			}

			if (IsCompleteMatch(s, _regexFloat))
			{
				decimal test;
				// decimal.TryParse follows the current culture's separators, so the same text can
				// parse differently between cultures.
				if (decimal.TryParse(s, out test))
				{
					return test;
				}
				// When TryParse fails, the input string itself comes back instead of null, so
				// callers see a string rather than "no match".
				return s;
			}

			if (IsCompleteMatch(s, _regexInteger))
			{
				// The pattern limits the characters but not the length, so a run of more than
				// nineteen digits exceeding long.MaxValue makes Int64.Parse throw
				// OverflowException instead of returning null.
				return Int64.Parse(s);
			}

			return null;
		}

		/// <summary>
		/// A match counts only when it starts at index 0 and spans the whole text. Example: the
		/// integer pattern on "12ab" finds "12", whose length 2 differs from 4, so the result is
		/// false. A null text is rejected before matching.
		/// </summary>
		static bool IsCompleteMatch(string s, Regex regex)
		{
			if (s == null) return false;
			Match m = regex.Match(s);
			if (m != null && m.Success && m.Index == 0 && m.Length == s.Length)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// attempts to find a matching operator in our type through reflection.  Note: this will return true for more places
		/// than we allow (e.g. use of SourceCode.DataItems.Units and their relationship to seconds, meters etc).  Don't try to
		/// catch all of these problems here.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="op"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		static object TryReflectiveOperation(object a, Operation op, object b)
		{
			// ClrOperator.False serves only as the starting value; every case below either
			// overwrites it or returns.
			ClrOperator clrop = ClrOperator.False;

			// Operations without a mapping here, such as StartsWith, EndsWith and Contains, return
			// null without any reflective lookup.
			switch (op)
			{
				case Operation.Add:
					clrop = ClrOperator.Addition;
					break;
				case Operation.Subtract:
					clrop = ClrOperator.Subtraction;
					break;
				case Operation.Multiply:
					clrop = ClrOperator.Multiply;
					break;
				case Operation.Divide:
					clrop = ClrOperator.Division;
					break;
				case Operation.And:
					clrop = ClrOperator.BitwiseAnd;
					break;
				case Operation.Or:
					clrop = ClrOperator.BitwiseOr;
					break;
				case Operation.Xor:
					clrop = ClrOperator.ExclusiveOr;
					break;
				case Operation.Not:
					// Not and Negate map to unary CLR operators, yet b is still passed along to
					// OperatorAny with them.
					clrop = ClrOperator.LogicalNot;
					break;
				case Operation.LessThan:
					clrop = ClrOperator.LessThan;
					break;
				case Operation.GreaterThan:
					clrop = ClrOperator.GreaterThan;
					break;
				case Operation.EqualTo:
					clrop = ClrOperator.Equality;
					break;
				case Operation.NotEqualTo:
					clrop = ClrOperator.Inequality;
					break;
				case Operation.LessThanOrEqual:
					clrop = ClrOperator.LessThanOrEqual;
					break;
				case Operation.GreaterThanOrEqual:
					clrop = ClrOperator.GreaterThanOrEqual;
					break;
				case Operation.Negate:
					clrop = ClrOperator.UnaryNegation;
					break;
				default:
					return null;
			}

			// The value from ReflectOperators.OperatorAny is returned as is, so its null or
			// exception behavior becomes Combine's result.
			return ReflectOperators.OperatorAny(a, clrop, b);
		}

		/// <summary>
		/// Dispatches on the boxed runtime type of each value. On a boxed value, `is` matches only
		/// that exact type, so a boxed float is not a double and vice versa. The chain covers all
		/// 81 pairings of byte, short, int, long, decimal, double, float, bool and string, plus
		/// TimeSpan with TimeSpan. Because each test needs a distinct type pair, their order does
		/// not change which overload runs.
		/// </summary>
		static object Combine(object a, object b, Operation op)
		{
			if (a is byte && b is byte) return Apply((byte) a, (byte) b, op);
			if (a is byte && b is short) return Apply((byte) a, (short) b, op);
			if (a is byte && b is int) return Apply((byte) a, (int) b, op);
			if (a is byte && b is long) return Apply((byte) a, (long) b, op);
			if (a is byte && b is decimal) return Apply((byte) a, (decimal) b, op);
			if (a is byte && b is double) return Apply((byte) a, (double) b, op);
			if (a is byte && b is float) return Apply((byte) a, (float) b, op);
			if (a is byte && b is bool) return Apply((byte) a, (bool) b, op);
			if (a is byte && b is string) return Apply((byte) a, (string) b, op);
			if (a is short && b is byte) return Apply((short) a, (byte) b, op);
			if (a is short && b is short) return Apply((short) a, (short) b, op);
			if (a is short && b is int) return Apply((short) a, (int) b, op);
			if (a is short && b is long) return Apply((short) a, (long) b, op);
			if (a is short && b is decimal) return Apply((short) a, (decimal) b, op);
			if (a is short && b is double) return Apply((short) a, (double) b, op);
			if (a is short && b is float) return Apply((short) a, (float) b, op);
			if (a is short && b is bool) return Apply((short) a, (bool) b, op);
			if (a is short && b is string) return Apply((short) a, (string) b, op);
			if (a is int && b is byte) return Apply((int) a, (byte) b, op);
			if (a is int && b is short) return Apply((int) a, (short) b, op);
			if (a is int && b is int) return Apply((int) a, (int) b, op);
			if (a is int && b is long) return Apply((int) a, (long) b, op);
			if (a is int && b is decimal) return Apply((int) a, (decimal) b, op);
			if (a is int && b is double) return Apply((int) a, (double) b, op);
			if (a is int && b is float) return Apply((int) a, (float) b, op);
			if (a is int && b is bool) return Apply((int) a, (bool) b, op);
			if (a is int && b is string) return Apply((int) a, (string) b, op);
			if (a is long && b is byte) return Apply((long) a, (byte) b, op);
			if (a is long && b is short) return Apply((long) a, (short) b, op);
			if (a is long && b is int) return Apply((long) a, (int) b, op);
			if (a is long && b is long) return Apply((long) a, (long) b, op);
			if (a is long && b is decimal) return Apply((long) a, (decimal) b, op);
			if (a is long && b is double) return Apply((long) a, (double) b, op);
			if (a is long && b is float) return Apply((long) a, (float) b, op);
			if (a is long && b is bool) return Apply((long) a, (bool) b, op);
			if (a is long && b is string) return Apply((long) a, (string) b, op);
			if (a is decimal && b is byte) return Apply((decimal) a, (byte) b, op);
			if (a is decimal && b is short) return Apply((decimal) a, (short) b, op);
			if (a is decimal && b is int) return Apply((decimal) a, (int) b, op);
			if (a is decimal && b is long) return Apply((decimal) a, (long) b, op);
			if (a is decimal && b is decimal) return Apply((decimal) a, (decimal) b, op);
			if (a is decimal && b is double) return Apply((decimal) a, (double) b, op);
			if (a is decimal && b is float) return Apply((decimal) a, (float) b, op);
			if (a is decimal && b is bool) return Apply((decimal) a, (bool) b, op);
			if (a is decimal && b is string) return Apply((decimal) a, (string) b, op);
			if (a is double && b is byte) return Apply((double) a, (byte) b, op);
			if (a is double && b is short) return Apply((double) a, (short) b, op);
			if (a is double && b is int) return Apply((double) a, (int) b, op);
			if (a is double && b is long) return Apply((double) a, (long) b, op);
			if (a is double && b is decimal) return Apply((double) a, (decimal) b, op);
			if (a is double && b is double) return Apply((double) a, (double) b, op);
			if (a is double && b is float) return Apply((double) a, (float) b, op);
			if (a is double && b is bool) return Apply((double) a, (bool) b, op);
			if (a is double && b is string) return Apply((double) a, (string) b, op);
			if (a is float && b is byte) return Apply((float) a, (byte) b, op);
			if (a is float && b is short) return Apply((float) a, (short) b, op);
			if (a is float && b is int) return Apply((float) a, (int) b, op);
			if (a is float && b is long) return Apply((float) a, (long) b, op);
			if (a is float && b is decimal) return Apply((float) a, (decimal) b, op);
			if (a is float && b is double) return Apply((float) a, (double) b, op);
			if (a is float && b is float) return Apply((float) a, (float) b, op);
			if (a is float && b is bool) return Apply((float) a, (bool) b, op);
			if (a is float && b is string) return Apply((float) a, (string) b, op);
			if (a is bool && b is byte) return Apply((bool) a, (byte) b, op);
			if (a is bool && b is short) return Apply((bool) a, (short) b, op);
			if (a is bool && b is int) return Apply((bool) a, (int) b, op);
			if (a is bool && b is long) return Apply((bool) a, (long) b, op);
			if (a is bool && b is decimal) return Apply((bool) a, (decimal) b, op);
			if (a is bool && b is double) return Apply((bool) a, (double) b, op);
			if (a is bool && b is float) return Apply((bool) a, (float) b, op);
			if (a is bool && b is bool) return Apply((bool) a, (bool) b, op);
			if (a is bool && b is string) return Apply((bool) a, (string) b, op);
			if (a is string && b is byte) return Apply((string) a, (byte) b, op);
			if (a is string && b is short) return Apply((string) a, (short) b, op);
			if (a is string && b is int) return Apply((string) a, (int) b, op);
			if (a is string && b is long) return Apply((string) a, (long) b, op);
			if (a is string && b is decimal) return Apply((string) a, (decimal) b, op);
			if (a is string && b is double) return Apply((string) a, (double) b, op);
			if (a is string && b is float) return Apply((string) a, (float) b, op);
			if (a is string && b is bool) return Apply((string) a, (bool) b, op);
			if (a is string && b is string) return Apply((string) a, (string) b, op);
			if (a is TimeSpan && b is TimeSpan) return Apply((TimeSpan) a, (TimeSpan) b, op);
			// Every pairing not listed above ends here: DateTime, char, sbyte, unsigned types, or
			// a TimeSpan beside anything other than a TimeSpan.
			return TryReflectiveOperation(a, op, b);
		}

		/// <summary>
		/// C# promotes byte operands to int, so results are boxed ints rather than bytes: 200 + 100
		/// gives 300 with no wrap, and 3 - 5 gives -2. Divide truncates, so 7 / 2 = 3, and a zero
		/// divisor throws DivideByZeroException. Operations missing from the switch, such as Not,
		/// Negate and StartsWith, fall to the null at the end.
		/// </summary>
		static object Apply(byte a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			// Null here means "not defined for this pair" and passes through Evaluate unchanged;
			// it is not turned into an exception.
			return null;
		}

		static object Apply(byte a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(byte a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// The (long) casts repeat what C# promotion already does, so each result is a long or a
		/// bool. Bitwise operations on a byte and a long also give a long, for example 12 &amp; 10L
		/// = 8L.
		/// </summary>
		static object Apply(byte a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return (long) a / b;
				case Operation.GreaterThan:
					return (long) a > b;
				case Operation.GreaterThanOrEqual:
					return (long) a >= b;
				case Operation.LessThan:
					return (long) a < b;
				case Operation.LessThanOrEqual:
					return (long) a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return (long) a == b;
				case Operation.NotEqualTo:
					return (long) a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// C# has no &amp;, | or ^ for decimal, double or float, so And, Or and Xor are absent and
		/// give null for every pair that involves one of those types. A decimal divisor of zero
		/// throws DivideByZeroException.
		/// </summary>
		static object Apply(byte a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// Double arithmetic does not throw: 5 / 0.0 gives PositiveInfinity and 0 / 0.0 gives NaN.
		/// NaN makes every ordering and EqualTo false and NotEqualTo true.
		/// </summary>
		static object Apply(byte a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(byte a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// Only 0 and 1 are read as booleans, 0 as false and 1 as true, and the bool/bool overload
		/// then decides. Any other number, for example 2 beside true, yields null rather than a
		/// truth value. The same rule applies to every numeric/bool pair in both orders.
		/// </summary>
		static object Apply(byte a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		/// <summary>
		/// Only Add is defined: it concatenates the number's default text with the string, so 5 and
		/// "kg" give "5kg". Comparisons between a number and a string return null here.
		/// </summary>
		static object Apply(byte a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(short a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// Shorts are promoted to int like bytes, so short.MaxValue + 1 gives 32768 as an int
		/// instead of wrapping to a negative short.
		/// </summary>
		static object Apply(short a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(short a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// The short is widened to long, so every arithmetic and bitwise result here is a long.
		/// </summary>
		static object Apply(short a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(short a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(short a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(short a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(short a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		static object Apply(short a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(int a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(int a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// Add, Subtract and Multiply wrap silently unless the build enables checked arithmetic, so
		/// int.MaxValue + 1 gives int.MinValue. Divide truncates toward zero, so -7 / 2 = -3. Two
		/// ints reach this overload through Evaluate's same-type step, so a zero divisor's
		/// DivideByZeroException leaves Evaluate uncaught.
		/// </summary>
		static object Apply(int a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// The int is widened to long, so results are longs and an int/long product cannot overflow
		/// the way int/int can for values within int range.
		/// </summary>
		static object Apply(int a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(int a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(int a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(int a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(int a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		static object Apply(int a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// The explicit (long) casts on b match the implicit widening of the other cases; the byte
		/// never changes the sign or value of the long side.
		/// </summary>
		static object Apply(long a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / (long) b;
				case Operation.GreaterThan:
					return a > (long) b;
				case Operation.GreaterThanOrEqual:
					return a >= (long) b;
				case Operation.LessThan:
					return a < (long) b;
				case Operation.LessThanOrEqual:
					return a <= (long) b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == (long) b;
				case Operation.NotEqualTo:
					return a != (long) b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(long a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(long a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// Same rules as int/int at 64 bits: arithmetic wraps unless the build enables checked
		/// arithmetic, Divide truncates, and a zero divisor throws out of Evaluate.
		/// </summary>
		static object Apply(long a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.And:
					return a & b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		static object Apply(long a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(long a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(long a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(long a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		static object Apply(long a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Decimal arithmetic throws OverflowException rather than wrapping when a result exceeds
		/// its range, and it keeps about 28 significant digits, so 1m / 3 gives
		/// 0.3333333333333333333333333333.
		/// </summary>
		static object Apply(decimal a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= (decimal) b;
				case Operation.LessThan:
					return a < (decimal) b;
				case Operation.LessThanOrEqual:
					return a <= (decimal) b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(decimal a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(decimal a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(decimal a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// EqualTo compares numeric value and ignores scale, so 1.0m == 1.00m is true. Same-type
		/// decimal pairs arrive here outside Evaluate's try blocks, so division by zero and
		/// overflow reach the caller as exceptions.
		/// </summary>
		static object Apply(decimal a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// C# has no implicit conversion between decimal and double, so a is cast to double and
		/// every result is a double. The cast keeps only double precision, so 0.1m becomes the
		/// nearest double, and equality with a decimal written out to more digits can fail.
		/// </summary>
		static object Apply(decimal a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return (double) a + b;
				case Operation.Divide:
					return (double) a / b;
				case Operation.GreaterThan:
					return (double) a > b;
				case Operation.GreaterThanOrEqual:
					return (double) a >= b;
				case Operation.LessThan:
					return (double) a < b;
				case Operation.LessThanOrEqual:
					return (double) a <= b;
				case Operation.Multiply:
					return (double) a * b;
				case Operation.EqualTo:
					return (double) a == b;
				case Operation.NotEqualTo:
					return (double) a != b;
				case Operation.Subtract:
					return (double) a - b;
			}

			return null;
		}

		/// <summary>
		/// a goes to double and the float widens to double implicitly, so the arithmetic and its
		/// results are double precision.
		/// </summary>
		static object Apply(decimal a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return (double) a + b;
				case Operation.Divide:
					return (double) a / b;
				case Operation.GreaterThan:
					return (double) a > b;
				case Operation.GreaterThanOrEqual:
					return (double) a >= b;
				case Operation.LessThan:
					return (double) a < b;
				case Operation.LessThanOrEqual:
					return (double) a <= b;
				case Operation.Multiply:
					return (double) a * b;
				case Operation.EqualTo:
					return (double) a == b;
				case Operation.NotEqualTo:
					return (double) a != b;
				case Operation.Subtract:
					return (double) a - b;
			}

			return null;
		}

		/// <summary>
		/// The decimal test is by value, so 1.00m counts as 1 and is treated as true.
		/// </summary>
		static object Apply(decimal a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		/// <summary>
		/// Concatenation keeps the decimal's scale and the current culture's separator, so 1.50m
		/// and "x" give "1.50x" where the separator is a dot.
		/// </summary>
		static object Apply(decimal a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(double a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(double a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(double a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(double a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// Mirror of decimal/double: b is cast to double before every operation, so results are
		/// doubles.
		/// </summary>
		static object Apply(double a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + (double) b;
				case Operation.Divide:
					return a / (double) b;
				case Operation.GreaterThan:
					return a > (double) b;
				case Operation.GreaterThanOrEqual:
					return a >= (double) b;
				case Operation.LessThan:
					return a < (double) b;
				case Operation.LessThanOrEqual:
					return a <= (double) b;
				case Operation.Multiply:
					return a * (double) b;
				case Operation.EqualTo:
					return a == (double) b;
				case Operation.NotEqualTo:
					return a != (double) b;
				case Operation.Subtract:
					return a - (double) b;
			}

			return null;
		}

		/// <summary>
		/// All mixed numeric pairs from Evaluate land here after widening, and usual floating rules
		/// apply: 0.1 + 0.2 EqualTo 0.3 is false, and 1.0 / 0 gives PositiveInfinity.
		/// </summary>
		static object Apply(double a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(double a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					// The float is widened exactly, but 0.1f as a double is 0.100000001490116...,
					// so EqualTo between 0.1 and 0.1f is false.
					return a == (float) b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// The test is exact, so 0.9999999 is not read as true and the pair yields null.
		/// </summary>
		static object Apply(double a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		/// <summary>
		/// The double is formatted with the current culture, so 1.5 and "x" give "1.5x" or "1,5x"
		/// depending on the culture.
		/// </summary>
		static object Apply(double a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Results stay single precision, about seven significant digits, so 16777216f + 1 gives
		/// 16777216f.
		/// </summary>
		static object Apply(float a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(float a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(float a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(float a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// b is cast to double and the float widens, so the float/decimal pair computes in double
		/// precision and returns doubles.
		/// </summary>
		static object Apply(float a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + (double) b;
				case Operation.Divide:
					return a / (double) b;
				case Operation.GreaterThan:
					return a > (double) b;
				case Operation.GreaterThanOrEqual:
					return a >= (double) b;
				case Operation.LessThan:
					return a < (double) b;
				case Operation.LessThanOrEqual:
					return a <= (double) b;
				case Operation.Multiply:
					return a * (double) b;
				case Operation.EqualTo:
					return a == (double) b;
				case Operation.NotEqualTo:
					return a != (double) b;
				case Operation.Subtract:
					return a - (double) b;
			}

			return null;
		}

		static object Apply(float a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		/// <summary>
		/// Both sides are float, so results stay float and carry its rounding; Divide by zero gives
		/// an infinity or NaN rather than an exception.
		/// </summary>
		static object Apply(float a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.Divide:
					return a / b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.Multiply:
					return a * b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

		static object Apply(float a, bool b, Operation op)
		{
			if (a == 0 || a == 1)
			{
				return Apply((bool) Convert.ChangeType(a, typeof(bool)), b, op);
			}

			return null;
		}

		static object Apply(float a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Mirror of the numeric/bool rule: a right-hand 0 or 1 becomes false or true, and any
		/// other number gives null.
		/// </summary>
		static object Apply(bool a, byte b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, short b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, int b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, long b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, decimal b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, double b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		static object Apply(bool a, float b, Operation op)
		{
			if (b == 0 || b == 1)
			{
				return Apply(a, (bool) Convert.ChangeType(b, typeof(bool)), op);
			}

			return null;
		}

		/// <summary>
		/// Only logical and equality operations apply; Add, Subtract and the ordering comparisons
		/// give null, so true &gt; false is undefined here. And and Or use the non-short-circuit
		/// &amp; and |, which on bools give the ordinary logical results.
		/// </summary>
		static object Apply(bool a, bool b, Operation op)
		{
			switch (op)
			{
				case Operation.And:
					return a & b;
				case Operation.Or:
					return a | b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Xor:
					return a ^ b;
			}

			return null;
		}

		/// <summary>
		/// Concatenation uses bool's own text, so true and "x" give "Truex" with a capital T.
		/// </summary>
		static object Apply(bool a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Only Add is defined, with the string first: "id" and 7 give "id7"; any other operation
		/// on a string and a number gives null.
		/// </summary>
		static object Apply(string a, byte b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, short b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, int b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, long b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, decimal b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, double b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		static object Apply(string a, float b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Bool's default text is used, so "x" and false give "xFalse".
		/// </summary>
		static object Apply(string a, bool b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
			}

			return null;
		}

		/// <summary>
		/// Ordering uses String.Compare, which is culture-sensitive and case-sensitive, while
		/// EqualTo, NotEqualTo, StartsWith, EndsWith and Contains ignore case. GreaterThan and
		/// LessThan test for exactly 1 and -1, whereas the OrEqual forms test only the sign.
		/// Evaluate never passes null strings here.
		/// </summary>
		static object Apply(string a, string b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.GreaterThan:
					// Example: "b" against "a" makes String.Compare return 1, so GreaterThan is
					// true.
					return String.Compare(a, b) == 1;
				case Operation.GreaterThanOrEqual:
					return String.Compare(a, b) >= 0;
				case Operation.LessThan:
					return String.Compare(a, b) == -1;
				case Operation.LessThanOrEqual:
					return String.Compare(a, b) <= 0;
				case Operation.EqualTo:
					// EqualTo is case insensitive
					return a.ToUpperInvariant() == b.ToUpperInvariant();
				case Operation.NotEqualTo:
					// Both sides are upper-cased with invariant rules, so "abc" and "ABC" are not
					// unequal and NotEqualTo gives false.
					return a.ToUpperInvariant() != b.ToUpperInvariant();
				case Operation.StartsWith:
					// Ordinal ignore-case matching with no culture rules; an empty b matches every
					// a.
					return a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
				case Operation.EndsWith:
					// Example: "Report.PDF" ends with ".pdf" gives true.
					return a.EndsWith(b, StringComparison.OrdinalIgnoreCase);
				case Operation.Contains:
					// Both sides are upper-cased with invariant rules before an ordinal search, so
					// "Hello World" contains "WORLD".
					return a.ToUpperInvariant().Contains(b.ToUpperInvariant());
			}

			return null;
		}

		/// <summary>
		/// Only addition, subtraction and comparisons are defined; Multiply and Divide give null. A
		/// sum or difference outside TimeSpan's range throws OverflowException. Evaluate's
		/// time-of-day path turns that into null, but a same-type pair of TimeSpans lets it reach
		/// the caller.
		/// </summary>
		static object Apply(TimeSpan a, TimeSpan b, Operation op)
		{
			switch (op)
			{
				case Operation.Add:
					return a + b;
				case Operation.GreaterThan:
					return a > b;
				case Operation.GreaterThanOrEqual:
					return a >= b;
				case Operation.LessThan:
					return a < b;
				case Operation.LessThanOrEqual:
					return a <= b;
				case Operation.EqualTo:
					return a == b;
				case Operation.NotEqualTo:
					return a != b;
				case Operation.Subtract:
					return a - b;
			}

			return null;
		}

	}
}
