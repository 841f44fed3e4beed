/*
 * Evaluates an Operation on two boxed values by matching their runtime types and running the
 * native C# arithmetic, comparison, bitwise or string operators. Evaluate turns nulls away.
 * Combine then tests the exact boxed type of each operand against nine types (byte, short, int,
 * long, decimal, double, float, bool, string) and calls the Apply overload for that pair, so the
 * compiler's own promotion rules fix each result type. Any pair outside that grid goes to
 * TryReflectiveOperation, which maps the operation to a ClrOperator and hands both values to
 * ReflectOperators.OperatorAny. Inside the grid, an operation that an overload does not handle
 * yields null, and text operands are parsed with Convert before any numeric work.
 */
using System;
using SourceCode.ComponentModel;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
    /// <summary>
    /// The class has no fields of its own, and every member is static. Each result depends only on
    /// the arguments and on the current culture, which the string parsing and formatting paths
    /// read.
    /// </summary>
    internal static class GenericOperations
    {
        /// <summary>
        /// Public entry point. A null on either side gives null for every operation, EqualTo and
        /// NotEqualTo included, so null compared with null yields null rather than true. Non-null
        /// values go to Combine unchanged, with no conversion here.
        /// </summary>
        public static object Evaluate(object a, object b, Operation op)
        {
            if (null == a || null == b)
            {
                // Without this check, a null would fail every is test in Combine and fall through
                // to TryReflectiveOperation.
                return null;
            }
            return Combine(a, b, op);
        }

        /// <summary>
        /// Fallback for operand types outside the nine that Combine handles, for example char,
        /// sbyte, ushort, uint, ulong, or any reference type other than string. The parameters come
        /// in the order (a, op, b), unlike Combine's (a, b, op).
        /// </summary>
        private static object TryReflectiveOperation(object a, Operation op, object b)
        {
            // This initial value is never used. Every named case overwrites it, and the default
            // case returns before the call.
            ClrOperator oper = ClrOperator.False;

            // Each Operation maps one to one onto a CLR operator kind, so the reflective call
            // looks for the operator that C# would use for the same symbol.
            switch (op)
            {
                case Operation.Add:
                    oper = ClrOperator.Addition;
             	    break;
                    
                case Operation.Subtract:
                    oper = ClrOperator.Subtraction; 
            	    break;
                    
                case Operation.Multiply:
        		    oper = ClrOperator.Multiply; 
                    break;
                    
                case Operation.Divide:
                    oper = ClrOperator.Division; 
                    break;
                    
                case Operation.And:
                    oper = ClrOperator.BitwiseAnd; 
                    break;
                    
                case Operation.Or:
                    oper = ClrOperator.BitwiseOr;
                    break;
                    
                case Operation.Xor:
                    oper = ClrOperator.ExclusiveOr;
                    break;
                    
                case Operation.Not:
                    oper = ClrOperator.LogicalNot;
                    break;
                    
                case Operation.LessThan:
                    oper = ClrOperator.LessThan;
                    break;
                    
                case Operation.GreaterThan:
                    oper = ClrOperator.GreaterThan; 
                    break;
                    
                case Operation.EqualTo:
                    oper = ClrOperator.Equality;
                    break;
                    
                case Operation.NotEqualTo:
                    oper = ClrOperator.Inequality;
                    break;
                    
                case Operation.LessThanOrEqual:
                    oper = ClrOperator.LessThanOrEqual;
                    break;
                    
                case Operation.GreaterThanOrEqual:
                    oper = ClrOperator.GreaterThanOrEqual;
                    break;
                    
                case Operation.Negate:
                    oper = ClrOperator.UnaryNegation; 
                    break;
                            
                // Concat has no case here, so concatenating, say, a char with a uint gives null
                // without calling OperatorAny.
                default:
                    return null;
            }

            // Whatever OperatorAny returns passes straight back through Combine and Evaluate to
            // the caller, including its result for types that define no such operator.
            return ReflectOperators.OperatorAny(a, oper, b);
        }

        /// <summary>
        /// Dispatches on the exact runtime type of each boxed operand. An is test on a value type
        /// matches only that exact type, so a boxed int never matches is long and a boxed short
        /// never matches is int. At most one of the 81 tests can succeed, so their order does not
        /// change the outcome, and each cast unboxes to the type just tested.
        /// </summary>
        private static object Combine(object a, object b, Operation op)
        {
            // Each branch casts to the tested types, so overload resolution picks the Apply with
            // exactly those parameter types. Concat between two numbers, such as 1 and 2, gives
            // null, because no number-number overload has a Concat case and these pairs never
            // reach the reflective fallback.
            if (a is byte && b is byte)
            {
                return Apply((byte) a, (byte) b, op);
            }
            if (a is byte && b is short)
            {
                return Apply((byte) a, (short) b, op);
            }
            if (a is byte && b is int)
            {
                return Apply((byte) a, (int) b, op);
            }
            if (a is byte && b is long)
            {
                return Apply((byte) a, (long) b, op);
            }
            if (a is byte && b is decimal)
            {
                return Apply((byte) a, (decimal) b, op);
            }
            if (a is byte && b is double)
            {
                return Apply((byte) a, (double) b, op);
            }
            if (a is byte && b is float)
            {
                return Apply((byte) a, (float) b, op);
            }
            // A byte meets a bool. The overload only gives a result when the byte is 0 or 1.
            if (a is byte && b is bool)
            {
                return Apply((byte)a, (bool)b, op);
            }
            // A byte meets text. Concat joins them, and other operations parse the text as Int64
            // first.
            if (a is byte && b is string)
            {
                return Apply((byte)a, (string)b, op);
            }
            
            // Pairs with a short on the left. Arithmetic results are int, or wider when the right
            // side is wider.
            if (a is short && b is byte)
            {
                return Apply((short)a, (byte)b, op);
            }
            if (a is short && b is short)
            {
                return Apply((short)a, (short)b, op);
            }
            if (a is short && b is int)
            {
                return Apply((short)a, (int)b, op);
            }
            if (a is short && b is long)
            {
                return Apply((short)a, (long)b, op);
            }
            if (a is short && b is decimal)
            {
                return Apply((short)a, (decimal)b, op);
            }
            if (a is short && b is double)
            {
                return Apply((short)a, (double)b, op);
            }
            if (a is short && b is float)
            {
                return Apply((short)a, (float)b, op);
            }
            if (a is short && b is bool)
            {
                return Apply((short)a, (bool)b, op);
            }
            if (a is short && b is string)
            {
                return Apply((short)a, (string)b, op);
            }
            
            // Pairs with an int on the left. Results stay int unless the other side is long,
            // decimal, double or float.
            if (a is int && b is byte)
            {
                return Apply((int)a, (byte)b, op);
            }
            if (a is int && b is short)
            {
                return Apply((int)a, (short)b, op);
            }
            if (a is int && b is int)
            {
                return Apply((int)a, (int)b, op);
            }
            if (a is int && b is long)
            {
                return Apply((int)a, (long)b, op);
            }
            if (a is int && b is decimal)
            {
                return Apply((int)a, (decimal)b, op);
            }
            if (a is int && b is double)
            {
                return Apply((int)a, (double)b, op);
            }
            if (a is int && b is float)
            {
                return Apply((int)a, (float)b, op);
            }
            if (a is int && b is bool)
            {
                return Apply((int)a, (bool)b, op);
            }
            if (a is int && b is string)
            {
                return Apply((int)a, (string)b, op);
            }
            
            // Pairs with a long on the left. Integer results are always long.
            if (a is long && b is byte)
            {
                return Apply((long)a, (byte)b, op);
            }
            if (a is long && b is short)
            {
                return Apply((long)a, (short)b, op);
            }
            if (a is long && b is int)
            {
                return Apply((long)a, (int)b, op);
            }
            if (a is long && b is long)
            {
                return Apply((long)a, (long)b, op);
            }
            if (a is long && b is decimal)
            {
                return Apply((long)a, (decimal)b, op);
            }
            if (a is long && b is double)
            {
                return Apply((long)a, (double)b, op);
            }
            if (a is long && b is float)
            {
                return Apply((long)a, (float)b, op);
            }
            if (a is long && b is bool)
            {
                return Apply((long)a, (bool)b, op);
            }
            if (a is long && b is string)
            {
                return Apply((long)a, (string)b, op);
            }
            
            // Pairs with a decimal on the left. The double and float pairs switch to double
            // arithmetic.
            if (a is decimal && b is byte)
            {
                return Apply((decimal)a, (byte)b, op);
            }
            if (a is decimal && b is short)
            {
                return Apply((decimal)a, (short)b, op);
            }
            if (a is decimal && b is int)
            {
                return Apply((decimal)a, (int)b, op);
            }
            if (a is decimal && b is long)
            {
                return Apply((decimal)a, (long)b, op);
            }
            if (a is decimal && b is decimal)
            {
                return Apply((decimal)a, (decimal)b, op);
            }
            if (a is decimal && b is double)
            {
                return Apply((decimal)a, (double)b, op);
            }
            if (a is decimal && b is float)
            {
                return Apply((decimal)a, (float)b, op);
            }
            if (a is decimal && b is bool)
            {
                return Apply((decimal)a, (bool)b, op);
            }
            if (a is decimal && b is string)
            {
                return Apply((decimal)a, (string)b, op);
            }
            
            // Pairs with a double on the left. Every numeric result is double.
            if (a is double && b is byte)
            {
                return Apply((double)a, (byte)b, op);
            }
            if (a is double && b is short)
            {
                return Apply((double)a, (short)b, op);
            }
            if (a is double && b is int)
            {
                return Apply((double)a, (int)b, op);
            }
            if (a is double && b is long)
            {
                return Apply((double)a, (long)b, op);
            }
            if (a is double && b is decimal)
            {
                return Apply((double)a, (decimal)b, op);
            }
            if (a is double && b is double)
            {
                return Apply((double)a, (double)b, op);
            }
            if (a is double && b is float)
            {
                return Apply((double)a, (float)b, op);
            }
            if (a is double && b is bool)
            {
                return Apply((double)a, (bool)b, op);
            }
            if (a is double && b is string)
            {
                return Apply((double)a, (string)b, op);
            }
            
            // Pairs with a float on the left. Results are float, except with double or decimal,
            // which give double.
            if (a is float && b is byte)
            {
                return Apply((float)a, (byte)b, op);
            }
            if (a is float && b is short)
            {
                return Apply((float)a, (short)b, op);
            }
            if (a is float && b is int)
            {
                return Apply((float)a, (int)b, op);
            }
            if (a is float && b is long)
            {
                return Apply((float)a, (long)b, op);
            }
            if (a is float && b is decimal)
            {
                return Apply((float)a, (decimal)b, op);
            }
            if (a is float && b is double)
            {
                return Apply((float)a, (double)b, op);
            }
            if (a is float && b is float)
            {
                return Apply((float)a, (float)b, op);
            }
            if (a is float && b is bool)
            {
                return Apply((float)a, (bool)b, op);
            }
            if (a is float && b is string)
            {
                return Apply((float)a, (string)b, op);
            }
            
            // Pairs with a bool on the left. Numbers must be exactly 0 or 1 to take part.
            if (a is bool && b is byte)
            {
                return Apply((bool)a, (byte)b, op);
            }
            if (a is bool && b is short)
            {
                return Apply((bool)a, (short)b, op);
            }
            if (a is bool && b is int)
            {
                return Apply((bool)a, (int)b, op);
            }
            if (a is bool && b is long)
            {
                return Apply((bool)a, (long)b, op);
            }
            if (a is bool && b is decimal)
            {
                return Apply((bool)a, (decimal)b, op);
            }
            if (a is bool && b is double)
            {
                return Apply((bool)a, (double)b, op);
            }
            if (a is bool && b is float)
            {
                return Apply((bool)a, (float)b, op);
            }
            if (a is bool && b is bool)
            {
                return Apply((bool)a, (bool)b, op);
            }
            if (a is bool && b is string)
            {
                return Apply((bool)a, (string)b, op);
            }

            // Pairs with text on the left. The text is parsed to the other side's numeric family,
            // or to bool, unless the operation is Concat.
            if (a is string && b is byte)
            {
                return Apply((string)a, (byte)b, op);
            }
            if (a is string && b is short)
            {
                return Apply((string)a, (short)b, op);
            }
            if (a is string && b is int)
            {
                return Apply((string)a, (int)b, op);
            }
            if (a is string && b is long)
            {
                return Apply((string)a, (long)b, op);
            }
            if (a is string && b is decimal)
            {
                return Apply((string)a, (decimal)b, op);
            }
            if (a is string && b is double)
            {
                return Apply((string)a, (double)b, op);
            }
            if (a is string && b is float)
            {
                return Apply((string)a, (float)b, op);
            }
            if (a is string && b is bool)
            {
                return Apply((string)a, (bool)b, op);
            }
            if (a is string && b is string)
            {
                return Apply((string)a, (string)b, op);
            }
            
            // Reached only when at least one operand is not one of the nine grid types, for
            // example a char with an int, or a DateTime with a TimeSpan.
            return TryReflectiveOperation(a, op, b);
        }

        /// <summary>
        /// Both bytes are promoted to int before each operator, so results are boxed int, never
        /// byte: 200 + 100 gives 300, not 44. Concat, Not and Negate have no case here and give
        /// null, as in every integer pair below.
        /// </summary>
        private static object Apply(byte a, byte b, Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return a + b;
                case Operation.And:
                    // Bitwise results are int as well: 12 And 10 gives 8.
                    return a & b;
                case Operation.Divide:
                    // Integer division truncates, so 7 / 2 gives 3, and a zero divisor throws
                    // DivideByZeroException.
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
        /// Both operands are promoted to int, so numeric results are boxed int: (byte)200 -
        /// (short)300 gives -100. A negative short keeps its sign bits, so 255 And -1 gives 255.
        /// </summary>
        private static object Apply(byte a, short b, Operation op)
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
        /// The byte widens to int and results are boxed int. Add and Multiply can leave int range:
        /// 255 * int.MaxValue wraps in an unchecked context and throws OverflowException in a
        /// checked one.
        /// </summary>
        private static object Apply(byte a, int b, Operation op)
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
        /// The byte widens to long, so every arithmetic and bitwise result is boxed long, and a
        /// caller must unbox it as long rather than int: 1 + 2L gives 3L.
        /// </summary>
        private static object Apply(byte a, long b, Operation op)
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
        /// The byte converts exactly to decimal, and results are decimal. There is no And, Or or
        /// Xor case, because C# defines no bitwise operators on decimal, so those give null. Divide
        /// by 0m throws DivideByZeroException, and 1 / 3m gives 0.3333333333333333333333333333.
        /// </summary>
        private static object Apply(byte a, decimal b, Operation op)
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
        /// The byte widens to double. Divide by 0.0 does not throw but gives Infinity, and 0 / 0.0
        /// gives NaN. Against NaN every comparison is false except NotEqualTo, which is true.
        /// </summary>
        private static object Apply(byte a, double b, Operation op)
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
        /// C# promotes the byte to float, not double, so results are float: (byte)1 / 3f gives a
        /// float near 0.3333333. Bitwise operations have no case and give null.
        /// </summary>
        private static object Apply(byte a, float b, Operation op)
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
        /// Only 0 and 1 stand for false and true. Any other byte, such as 2, gives null for every
        /// operation rather than counting as true. After conversion the bool, bool overload
        /// decides, so only the logical and equality operations give a value.
        /// </summary>
        private static object Apply(byte a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                // Convert.ChangeType returns the converted value boxed as bool, and the cast
                // unboxes it: 1 becomes true and 0 becomes false.
                return Apply((bool)Convert.ChangeType(a, typeof (bool)), b, op);
            }
            return null;
        }
        
        /// <summary>
        /// Concat and the parsing path treat the same text differently: (byte)5 with "03" gives
        /// "503" for Concat but 8L for Add.
        /// </summary>
        private static object Apply(byte a, string bs, Operation op)
        {
            
            if (op == Operation.Concat)
            {
                // String concatenation formats the byte with ToString and never parses, so any
                // text, numeric or not, is accepted here.
                return a + bs;
            }
            // The text is parsed before the switch, so every operation here other than Concat
            // needs bs to parse as a whole number in Int64 range. Other text throws
            // FormatException or OverflowException before any result is built.
            var b = Convert.ToInt64(bs);
            switch (op)
            {
                case Operation.Add:
                    return a + b;
                case Operation.And:
                    return a & b;
                case Operation.Divide:
                    // The parsed value is a long, so results are long: (byte)7 Divide "2" gives
                    // 3L, and "0" as the divisor throws DivideByZeroException.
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
        /// Promotion to int makes results boxed int. (short)-7 / (byte)2 gives -3, because integer
        /// division truncates toward zero.
        /// </summary>
        private static object Apply(short a, byte b, Operation op)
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
        /// Even two shorts give int results: 32767 + 1 gives 32768 rather than wrapping to -32768,
        /// and 32767 * 32767 still fits in int.
        /// </summary>
        private static object Apply(short a, short b, Operation op)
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
        /// The short widens to int with its sign, so Or of (short)-1 with 0 gives -1. Results are
        /// boxed int.
        /// </summary>
        private static object Apply(short a, int b, Operation op)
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
        /// The short widens to long with its sign, so Xor of (short)-1 with 0L gives -1L. Every
        /// numeric result here is boxed long.
        /// </summary>
        private static object Apply(short a, long b, Operation op)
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
        /// Results are decimal: (short)1 Subtract 0.5m gives 0.5m. Decimal arithmetic always checks
        /// its range, so a result beyond it throws OverflowException whatever the checked context.
        /// </summary>
        private static object Apply(short a, decimal b, Operation op)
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
        /// The short widens exactly to double. A zero divisor gives Infinity with the dividend's
        /// sign, so (short)-1 / 0.0 gives -Infinity.
        /// </summary>
        private static object Apply(short a, double b, Operation op)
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
        /// Every short fits exactly in a float, so the conversion loses nothing and results are
        /// float. Bitwise operations give null.
        /// </summary>
        private static object Apply(short a, float b, Operation op)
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
        /// Only 0 and 1 map to false and true. Negative shorts and any value above 1 give null.
        /// </summary>
        private static object Apply(short a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }
        /// <summary>
        /// The parsed text is a long, so results are long: (short)5 + "3" gives 8L. The parse runs
        /// first for every operation except Concat.
        /// </summary>
        private static object Apply(short a, string bs, Operation op)
        {
            // Concat formats the short with ToString, so (short)4 and "x" gives "4x" without
            // parsing.
            if (op == Operation.Concat)
            {
                return a + bs;
            }
            
            // Convert.ToInt64 uses the current culture's integer rules, which allow surrounding
            // white space and a leading sign but not a fraction, so "1.5" throws FormatException.
            var b = Convert.ToInt64(bs);
            switch (op)
            {
                case Operation.Add:
                    return a + b;
                case Operation.And:
                    return a & b;
                case Operation.Divide:
                    // A parsed "0" as divisor throws DivideByZeroException on the long division.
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
        /// The byte widens to int and results are boxed int. And, Or and Xor act on
        /// two's-complement bits, so -1 Xor (byte)255 gives -256.
        /// </summary>
        private static object Apply(int a, byte b, Operation op)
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
        /// The short widens to int. Ordinary quotients truncate, but int.MinValue / (short)-1
        /// throws OverflowException, the one integer quotient that does not fit.
        /// </summary>
        private static object Apply(int a, short b, Operation op)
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
        /// Both operands are int, so results stay int. Add, Subtract and Multiply wrap on overflow
        /// in an unchecked context, where int.MaxValue + 1 gives int.MinValue, and throw
        /// OverflowException in a checked one.
        /// </summary>
        private static object Apply(int a, int b, Operation op)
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
        /// The int widens to long, so results are long and int-range overflow cannot happen:
        /// int.MaxValue + 1L gives 2147483648L.
        /// </summary>
        private static object Apply(int a, long b, Operation op)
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
        /// Every int is exact in decimal, so comparisons are exact, and 3 EqualTo 3.0m gives true
        /// because decimal equality ignores trailing zeros.
        /// </summary>
        private static object Apply(int a, decimal b, Operation op)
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
        /// Every int is exact in double, and results are double. Divide never throws: 1 / 0.0 gives
        /// Infinity.
        /// </summary>
        private static object Apply(int a, double b, Operation op)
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
        /// The int converts to float, which keeps 24 bits of significand, so large values round:
        /// 16777217 EqualTo 16777216f gives true. Results are float.
        /// </summary>
        private static object Apply(int a, float b, Operation op)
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
        /// Maps 0 and 1 to false and true and forwards to the bool, bool overload. Values such as 2
        /// or -1 give null.
        /// </summary>
        private static object Apply(int a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }

        /// <summary>
        /// The parsed text is a long, so results are long: 5 + "3" gives 8L. Parsing runs before
        /// the switch for every operation except Concat, which needs no numeric text.
        /// </summary>
        private static object Apply(int a, string bs, Operation op)
        {
            // Concat runs before any parse, so 5 with "abc" gives "5abc", while Add with the same
            // text throws FormatException.
            if (op == Operation.Concat)
            {
                return a + bs;
            }
            
            // Text such as " -3 " parses to -3, because surrounding white space and a leading sign
            // are allowed. A value outside Int64 range throws OverflowException.
            var b = Convert.ToInt64(bs);
            switch (op)
            {
                case Operation.Add:
                    return a + b;
                case Operation.And:
                    return a & b;
                case Operation.Divide:
                    // 5 Divide "0" throws DivideByZeroException on the long division.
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
        /// The byte widens to long and results are long. Multiply can exceed Int64: long.MaxValue *
        /// (byte)2 wraps to -2 unchecked, or throws OverflowException when checked.
        /// </summary>
        private static object Apply(long a, byte b, Operation op)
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
        /// The short sign-extends to long before And, Or and Xor, so 255L And (short)-1 gives 255L,
        /// and 0L Or (short)-1 gives -1L.
        /// </summary>
        private static object Apply(long a, short b, Operation op)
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
        /// The int widens to long and results are long. long.MinValue / -1 throws
        /// OverflowException, just as int.MinValue / -1 does in the int pairs.
        /// </summary>
        private static object Apply(long a, int b, Operation op)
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
        /// Both operands are long, the widest integer type in the grid, so results stay long and
        /// long.MaxValue + 1 wraps to long.MinValue in an unchecked context.
        /// </summary>
        private static object Apply(long a, long b, Operation op)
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
        /// Every long converts exactly to decimal, so large values compare without rounding, unlike
        /// the double and float pairs: 9007199254740993 EqualTo 9007199254740993m gives true.
        /// </summary>
        private static object Apply(long a, decimal b, Operation op)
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
        /// The long converts to double, which holds 53 bits of significand, so values above 2^53
        /// round: 9007199254740993 EqualTo 9007199254740992.0 gives true.
        /// </summary>
        private static object Apply(long a, double b, Operation op)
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
        /// The long converts to float with 24 bits of significand, and results are float, so
        /// 16777217 Add 0f gives 16777216f.
        /// </summary>
        private static object Apply(long a, float b, Operation op)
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
        /// Only 0 and 1 convert to false and true. Any other long gives null for every operation.
        /// </summary>
        private static object Apply(long a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }

        /// <summary>
        /// The text is parsed as Int64 before the switch, for every operation except Concat.
        /// </summary>
        private static object Apply(long a, string bs, Operation op)
        {
            // Concat formats the long with ToString, so 12 and "34" gives "1234", while Add gives
            // 46L.
            if (op == Operation.Concat)
            {
                return a + bs;
            }
            // Text past Int64 range, such as "9223372036854775808", throws OverflowException
            // rather than rounding.
            var b = Convert.ToInt64(bs);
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
        /// The byte converts to decimal, and results keep decimal scale: 1.50m + (byte)1 gives
        /// 2.50m.
        /// </summary>
        private static object Apply(decimal a, byte b, Operation op)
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
        /// Decimal division by zero throws DivideByZeroException, unlike the double and float
        /// pairs, so 1.5m / (short)0 throws.
        /// </summary>
        private static object Apply(decimal a, short b, Operation op)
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
        /// Results are decimal. Multiply adds the operands' scales, so 1.5m * 2 gives 3.0m.
        /// </summary>
        private static object Apply(decimal a, int b, Operation op)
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
        /// Every long is exact in decimal. A result beyond decimal range, such as decimal.MaxValue
        /// * 2L, throws OverflowException whatever the checked context.
        /// </summary>
        private static object Apply(decimal a, long b, Operation op)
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
        /// Equality compares values, not scale: 1.0m EqualTo 1.00m gives true. And, Or and Xor have
        /// no case and give null.
        /// </summary>
        private static object Apply(decimal a, decimal b, Operation op)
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
        /// C# has no implicit conversion between decimal and double, so the decimal is cast
        /// explicitly and every result is double: 1.5m Add 2.25 gives 3.75 as a double. A decimal
        /// with more significant digits than a double holds, such as 0.1234567890123456789m, is
        /// rounded by the cast.
        /// </summary>
        private static object Apply(decimal a, double b, Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return (double)a + b;
                case Operation.Divide:
                    return (double)a / b;
                case Operation.GreaterThan:
                    return (double)a > b;
                case Operation.GreaterThanOrEqual:
                    return (double)a >= b;
                case Operation.LessThan:
                    return (double)a < b;
                case Operation.LessThanOrEqual:
                    return (double)a <= b;
                case Operation.Multiply:
                    return (double)a * b;
                case Operation.EqualTo:
                    return (double)a == b;
                case Operation.NotEqualTo:
                    return (double)a != b;
                case Operation.Subtract:
                    return (double)a - b;
            }
            return null;
        }

        /// <summary>
        /// The decimal is cast to double and the float then widens to double, so results are
        /// double, not float. The float's rounding carries over: 0.1m EqualTo 0.1f gives false,
        /// because 0.1f widened is 0.100000001490116....
        /// </summary>
        private static object Apply(decimal a, float b, Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return (double)a + b;
                case Operation.Divide:
                    return (double)a / b;
                case Operation.GreaterThan:
                    return (double)a > b;
                case Operation.GreaterThanOrEqual:
                    return (double)a >= b;
                case Operation.LessThan:
                    return (double)a < b;
                case Operation.LessThanOrEqual:
                    return (double)a <= b;
                case Operation.Multiply:
                    return (double)a * b;
                case Operation.EqualTo:
                    return (double)a == b;
                case Operation.NotEqualTo:
                    return (double)a != b;
                case Operation.Subtract:
                    return (double)a - b;
            }
            return null;
        }

        /// <summary>
        /// Decimal equality ignores scale, so 0.00m and 1.0m pass this test too, while 0.5m gives
        /// null.
        /// </summary>
        private static object Apply(decimal a, bool b, Operation op)
        {
            if (a == Decimal.Zero || a == Decimal.One)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }

        /// <summary>
        /// The text is parsed as decimal in the current culture before the switch, except for
        /// Concat. Concat uses the decimal's own text with its scale, so 1.50m and "2"
        /// give "1.502".
        /// </summary>
        private static object Apply(decimal a, string bs, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + bs;
            }
            // Fractional text parses here. 1.5m Add "2.25" gives 3.75m in a culture whose decimal
            // separator is '.', and where the separator is ',' the same text may fail or parse to
            // another value.
            var b = Convert.ToDecimal(bs);
            switch (op)
            {
                case Operation.Add:
                    return a + b;
                case Operation.Divide:
                    // A parsed zero divisor, such as "0", throws DivideByZeroException.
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
        /// The byte widens to double, and results are double even when whole: 2.0 * (byte)3 gives
        /// 6.0.
        /// </summary>
        private static object Apply(double a, byte b, Operation op)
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
        /// A NaN on the left makes EqualTo, LessThan and the other ordering comparisons false and
        /// NotEqualTo true.
        /// </summary>
        private static object Apply(double a, short b, Operation op)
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
        /// Divide never throws: 1.0 / 0 gives Infinity and 0.0 / 0 gives NaN.
        /// </summary>
        private static object Apply(double a, int b, Operation op)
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
        /// The long converts to double before the operator runs, so longs above 2^53 are rounded
        /// first.
        /// </summary>
        private static object Apply(double a, long b, Operation op)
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
        /// The decimal, double pair with its operands swapped: the decimal is cast explicitly to
        /// double, and every result is double.
        /// </summary>
        private static object Apply(double a, decimal b, Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return a + (double)b;
                case Operation.Divide:
                    return a / (double)b;
                case Operation.GreaterThan:
                    return a > (double)b;
                case Operation.GreaterThanOrEqual:
                    return a >= (double)b;
                case Operation.LessThan:
                    return a < (double)b;
                case Operation.LessThanOrEqual:
                    return a <= (double)b;
                case Operation.Multiply:
                    return a * (double)b;
                case Operation.EqualTo:
                    return a == (double)b;
                case Operation.NotEqualTo:
                    return a != (double)b;
                case Operation.Subtract:
                    return a - (double)b;
            }
            return null;
        }

        /// <summary>
        /// Plain IEEE 754 double arithmetic with exact equality, so 0.1 + 0.2 EqualTo 0.3 gives
        /// false. Bitwise operations and Concat give null.
        /// </summary>
        private static object Apply(double a, double b, Operation op)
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
        /// The float widens exactly to double, so its rounding error shows after widening, and 0.1
        /// EqualTo 0.1f gives false.
        /// </summary>
        private static object Apply(double a, float b, Operation op)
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
        /// Only exactly 0.0 or 1.0 convert. -0.0 also equals 0 and becomes false, while 0.5 or NaN
        /// give null.
        /// </summary>
        private static object Apply(double a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }

        private static object Apply(double a, string bs, Operation op)
        {
            if (op == Operation.Concat)
            {
                // Concat formats the double with ToString in the current culture, so 1.5 with "x"
                // gives "1.5x" or "1,5x", depending on the decimal separator.
                return a + bs;
            }
            var b = Convert.ToDouble(bs);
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
        /// The byte converts exactly to float, and results are float. Bitwise operations give null.
        /// </summary>
        private static object Apply(float a, byte b, Operation op)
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
        /// Results are float. Divide by (short)0 gives Infinity or NaN and never throws.
        /// </summary>
        private static object Apply(float a, short b, Operation op)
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
        /// The int converts to float with only 24 bits of significand: 0f + 16777217 gives
        /// 16777216f.
        /// </summary>
        private static object Apply(float a, int b, Operation op)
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
        /// The long converts to float, and results are float, so float rounding applies to both the
        /// conversion and the operation.
        /// </summary>
        private static object Apply(float a, long b, Operation op)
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
        /// The decimal is cast to double and the float widens, so results are double: 1.5f Add
        /// 2.25m gives 3.75 as a double.
        /// </summary>
        private static object Apply(float a, decimal b, Operation op)
        {
            switch (op)
            {
                case Operation.Add:
                    return a + (double)b;
                case Operation.Divide:
                    return a / (double)b;
                case Operation.GreaterThan:
                    return a > (double)b;
                case Operation.GreaterThanOrEqual:
                    return a >= (double)b;
                case Operation.LessThan:
                    return a < (double)b;
                case Operation.LessThanOrEqual:
                    return a <= (double)b;
                case Operation.Multiply:
                    return a * (double)b;
                case Operation.EqualTo:
                    return a == (double)b;
                case Operation.NotEqualTo:
                    return a != (double)b;
                case Operation.Subtract:
                    return a - (double)b;
            }
            return null;
        }

        /// <summary>
        /// The float widens exactly to double, and every result is double.
        /// </summary>
        private static object Apply(float a, double b, Operation op)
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
        /// Pure float arithmetic with float results: 16777216f + 1f gives 16777216f, because the
        /// exact sum rounds back.
        /// </summary>
        private static object Apply(float a, float b, Operation op)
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
        /// Only exactly 0 or 1 convert. Other floats, NaN included, give null.
        /// </summary>
        private static object Apply(float a, bool b, Operation op)
        {
            if (a == 0 || a == 1)
            {
                return Apply((bool)Convert.ChangeType(a, typeof(bool)), b, op);
            }
            return null;
        }

        /// <summary>
        /// The text is parsed as float in the current culture before the switch, Concat excepted.
        /// </summary>
        private static object Apply(float a, string bs, Operation op)
        {
            // Concat formats the float with ToString, so 0.1f with "x" gives "0.1x" where '.' is
            // the decimal separator.
            if (op == Operation.Concat)
            {
                return a + bs;
            }
            // The parsed text is rounded to float before comparing, so 0.1f EqualTo "0.1" gives
            // true.
            var b = Convert.ToSingle(bs);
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
        /// The byte, bool pair with its operands swapped: only 0 or 1 convert, and then the bool,
        /// bool overload runs.
        /// </summary>
        private static object Apply(bool a, byte b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Only (short)0 and (short)1 convert, and any other short gives null.
        /// </summary>
        private static object Apply(bool a, short b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Only 0 and 1 convert. true And 1 gives true, and true And 2 gives null.
        /// </summary>
        private static object Apply(bool a, int b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Only 0L and 1L convert, and any other long gives null.
        /// </summary>
        private static object Apply(bool a, long b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Decimal equality ignores scale, so 1.00m passes and becomes true.
        /// </summary>
        private static object Apply(bool a, decimal b, Operation op)
        {
            if (b == Decimal.Zero || b == Decimal.One)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// The comparison is exact: 1.0 passes, while 0.9999999 gives null.
        /// </summary>
        private static object Apply(bool a, double b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Only exactly 0f or 1f convert, and NaN gives null.
        /// </summary>
        private static object Apply(bool a, float b, Operation op)
        {
            if (b == 0 || b == 1)
            {
                return Apply(a, (bool)Convert.ChangeType(b, typeof(bool)), op);
            }
            return null;
        }

        /// <summary>
        /// Only the logical and equality operations have cases, so Add, Multiply and ordering
        /// comparisons give null. And and Or use the non-short-circuit operators, which makes no
        /// difference for two values already computed: true And false gives false.
        /// </summary>
        private static object Apply(bool a, bool b, Operation op)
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
        /// Only Concat gives a result, with the bool formatted as "True" or "False": true and "x"
        /// gives "Truex". The text is never parsed, so true EqualTo "True" gives null, while the
        /// same operands reversed reach the string, bool overload and give true.
        /// </summary>
        private static object Apply(bool a, string b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            return null;
        }

        private static object Apply(string a, byte b, Operation op)
        {

            // Concat keeps the original text, so "007" and 5 give "0075".
            if (op == Operation.Concat)
            {
                return a + b;
            }
            // The text is parsed before the switch, so every other operation needs a to parse as
            // an Int64. Text that does not parse throws from Convert.
            var sa = Convert.ToInt64(a);
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.And:
                    return sa & b;
                case Operation.Divide:
                    // Results are long: "7" Divide (byte)2 gives 3L, and a byte of 0 throws
                    // DivideByZeroException.
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.Or:
                    return sa | b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
                case Operation.Xor:
                    return sa ^ b;
            }
            return null;
        }

        /// <summary>
        /// Same shape as the string, byte overload. The short widens to long, so results are long:
        /// "-3" Multiply (short)2 gives -6L.
        /// </summary>
        private static object Apply(string a, short b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            
            var sa = Convert.ToInt64(a);
            
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.And:
                    return sa & b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.Or:
                    return sa | b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
                case Operation.Xor:
                    return sa ^ b;
            }
            return null;
        }

        /// <summary>
        /// Concat keeps the text as given and appends the int's ToString. Every other operation
        /// first parses the text as Int64, so "1.0" throws FormatException even for EqualTo.
        /// </summary>
        private static object Apply(string a, int b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            
            var sa = Convert.ToInt64(a);
            
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.And:
                    return sa & b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.Or:
                    return sa | b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
                case Operation.Xor:
                    return sa ^ b;
            }
            return null;
        }

        /// <summary>
        /// The text parses as Int64, so "9223372036854775807" Add 1L wraps to long.MinValue in an
        /// unchecked context.
        /// </summary>
        private static object Apply(string a, long b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            var sa = Convert.ToInt64(a);
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.And:
                    return sa & b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.Or:
                    return sa | b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
                case Operation.Xor:
                    return sa ^ b;
            }
            return null;
        }

        /// <summary>
        /// The text parses as decimal in the current culture, so fractional text works: "0.1" Add
        /// 0.2m gives 0.3m where '.' is the decimal separator. And, Or and Xor still parse first,
        /// then give null.
        /// </summary>
        private static object Apply(string a, decimal b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            var sa = Convert.ToDecimal(a);
            
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
            }
            return null;
        }

        private static object Apply(string a, double b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
            var sa = Convert.ToDouble(a);
            
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
            }
            return null;
        }

        /// <summary>
        /// The text is parsed as float before the switch for every operation except Concat.
        /// </summary>
        private static object Apply(string a, float b, Operation op)
        {
            if (op == Operation.Concat)
            {
                // Concat appends the float's ToString, so "v" and 2.5f gives "v2.5" where '.' is
                // the decimal separator.
                return a + b;
            }
        	var sa = Convert.ToSingle(a);
            
            switch (op)
            {
                case Operation.Add:
                    return sa + b;
                case Operation.Divide:
                    return sa / b;
                case Operation.GreaterThan:
                    return sa > b;
                case Operation.GreaterThanOrEqual:
                    return sa >= b;
                case Operation.LessThan:
                    return sa < b;
                case Operation.LessThanOrEqual:
                    return sa <= b;
                case Operation.Multiply:
                    return sa * b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Subtract:
                    return sa - b;
            }
            return null;
        }

        /// <summary>
        /// Concat appends "True" or "False" after the text, so "a" with true gives "aTrue".
        /// </summary>
        private static object Apply(string a, bool b, Operation op)
        {
            if (op == Operation.Concat)
            {
                return a + b;
            }
        	// Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
        	// white space. Any other text throws FormatException before the switch.
        	var sa = Convert.ToBoolean(a);
            
            switch (op)
            {
                case Operation.Add:
                    // Add joins the original text a, not the parsed sa, so "true" Add false gives
                    // "trueFalse". It differs from Concat only in that the text must parse as a
                    // bool first.
                    return a + b;
                case Operation.And:
                    return sa & b;
                case Operation.Or:
                    return sa | b;
                case Operation.EqualTo:
                    return sa == b;
                case Operation.NotEqualTo:
                    return sa != b;
                case Operation.Xor:
                    return sa ^ b;
            }
            return null;
        }

        /// <summary>
        /// No parsing takes place. EqualTo uses C#'s string ==, an ordinal, case-sensitive
        /// comparison, so "1.0" and "1" are unequal. Ordering comparisons have no case and give
        /// null, and so does every arithmetic operation other than Add.
        /// </summary>
        private static object Apply(string a, string b, Operation op)
        {
            switch (op)
            {
                // Add and Concat both join the text: "ab" Add "cd" gives "abcd".
                case Operation.Add:
                    return a + b;
                case Operation.Concat:
                    return a + b;
                case Operation.EqualTo:
                    return a == b;
                case Operation.NotEqualTo:
                    return a != b;
            }
            return null;
        }
    }
}
