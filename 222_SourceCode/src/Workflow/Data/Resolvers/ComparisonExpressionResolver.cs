/*
 * Compares a Left and a Right value using an Operator name. OnGetValue reads all three from the
 * Properties dictionary and passes the operands to GenericOperations.Evaluate with the matching
 * Operation. The dictionary is created empty on first use, so the three entries must be present
 * before OnGetValue runs. A missing key throws KeyNotFoundException. ComparisonHelper adds
 * comparisons that pick a Comparer<T> from the runtime type of the first value, plus null and
 * numeric tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Data.Resolvers.Properties;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a comparison expression
    /// </summary>
    public class ComparisonExpressionResolver : RuntimeDataResolverBase, IResolvedSimpleProperties
    {
        /// <summary>
        /// Returned by Id and held in a static field, so every instance reports the same
        /// identifier.
        /// </summary>
        private static string _operatorExpressionResolverId = "08E79698-DF4D-4959-A894-1EE32AA1B6A7";
        /// <summary>
        /// Holds the named inputs (Left, Right, Operator). It stays null until Properties is first
        /// read.
        /// </summary>
        private Dictionary<string, IResolvedValue> _properties;

        /// <summary>
        /// The identifer for this resolver
        /// </summary>
        public override string Id
        {
            get { return _operatorExpressionResolverId; }
        }

        /// <summary>
        /// Resolves the value
        /// </summary>
        /// <param name="data">The Resolver Xml</param>
        /// <returns>The resolved value</returns>
        public override object OnGetValue(string data)
        {
            // The operands are passed on unconverted. Any coercion between their types happens
            // inside Evaluate.
            object left = this.Properties["Left"].Value;
            object right = this.Properties["Right"].Value;

            object result = null;
            // The switch matches names case-sensitively, so "equal" falls through to default. A
            // null Operator value throws NullReferenceException on ToString.
            switch (this.Properties["Operator"].Value.ToString())
            {
                case "Equal":
                    result = GenericOperations.Evaluate(left, right, Operation.EqualTo);
                    break;
                case "NotEqual":
                    result = GenericOperations.Evaluate(left, right, Operation.NotEqualTo);
                    break;
                case "GreaterThan":
                    result = GenericOperations.Evaluate(left, right, Operation.GreaterThan);
                    break;
                case "LessThan":
                    result = GenericOperations.Evaluate(left, right, Operation.LessThan);
                    break;
                case "GreaterThanOrEqual":
                    result = GenericOperations.Evaluate(left, right, Operation.GreaterThanOrEqual);
                    break;
                case "LessThanOrEqual":
                    result = GenericOperations.Evaluate(left, right, Operation.LessThanOrEqual);
                    break;
                case "EndsWith":
                    result = GenericOperations.Evaluate(left, right, Operation.EndsWith);
                    break;
                case "StartsWith":
                    result = GenericOperations.Evaluate(left, right, Operation.StartsWith);
                    break;
                case "Contains":
                    result = GenericOperations.Evaluate(left, right, Operation.Contains);
                    break;
                // An unknown operator returns false at once and never reaches the type-mismatch
                // check below.
                default:
                    return false;
            }
            // A null from Evaluate means the operands could not be compared. It is reported as a
            // type mismatch instead of being returned.
            if (result == null)
            {
                throw new InvalidOperationException(Resources.TypeMismatchExceptionMessage);
            }
            return result;
        }

        /// <summary>
        /// Returns a dictionary of SimpleProperty objects
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, IResolvedValue> Properties
        {
            get
            {
                // Creating the dictionary on first access means every later read returns the same
                // instance, so entries added by callers persist.
                if (_properties == null)
                {
                    _properties = new Dictionary<string, IResolvedValue>();
                }
                return _properties;
            }
        }
    }

    internal static class ComparisonHelper
    {
        /// <summary>
        /// Dispatches on the runtime type of x only, and y is cast to that same type. Compare(3, 5)
        /// takes the int branch and gives a negative number. Compare(3, 5L) throws
        /// InvalidCastException because a boxed long cannot be unboxed as int. A null x throws at
        /// GetType. Any type not listed returns 0, which reads as equal.
        /// </summary>
        internal static int Compare(object x, object y)
        {
            Type type = x.GetType();
            if (type == typeof(bool))
            {
                return Compare<bool>(x, y);
            }
            else if (type == typeof(DateTime))
            {
                return Compare<DateTime>(x, y);
            }
            else if (type == typeof(decimal))
            {
                return Compare<decimal>(x, y);
            }
            else if (type == typeof(double))
            {
                return Compare<double>(x, y);
            }
            else if (type == typeof(int))
            {
                return Compare<int>(x, y);
            }
            else if (type == typeof(long))
            {
                return Compare<long>(x, y);
            }
            else if (type == typeof(string))
            {
                return Compare<string>(x, y);
            }
            else if(type == typeof(byte[]))
            {
                return Compare<byte[]>(x, y);
            }
            return 0;
        }

        internal static int Compare<T>(T x, T y)
        {
            // Comparer<T>.Default uses IComparable<T> or IComparable on T.
            var comparer = Comparer<T>.Default;
            return comparer.Compare(x, y); 
        }

        internal static int Compare<T>(object x, object y)
        {
            var comparer = Comparer<T>.Default;
            // These are unboxing casts, so they need exact runtime types. A boxed int cast to long
            // fails.
            return comparer.Compare((T)x, (T)y);
        }

        internal static bool IsNumber(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The TypeCode range SByte through Decimal covers the integer types, Single, Double
            // and Decimal. Boolean, Char, DateTime and String fall outside it. For example, 2.5f
            // is Single and returns true, while 'a' is Char and returns false.
            var typeCode = Convert.GetTypeCode(obj);
            return (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal);
        }

        internal static bool IsNull(object obj)
        {
            return obj == null;
        }

        internal static bool IsNull<T>(T obj)
        {
            // For a non-nullable value type T this is always false. For Nullable<T> it checks
            // whether the value is present.
            return obj == null;
        }
    }
}
