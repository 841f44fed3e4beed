/*
 * Interprets a compact byte code as a stack machine and returns the single value it computes.
 * Execute reads one opcode byte at a time from the stream's current position until the end.
 * Literal opcodes read their operand bytes and push a value, placeholder opcodes push a value
 * obtained from the CompiledExpression, and operator opcodes pop their operands and push one
 * result. ReadBytes and ReadString decode operands and throw ExecutionException on a truncated
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
    internal class Executor
    {
        private MemoryStream _code = null;
        private CompiledExpression _expr = null;
        private Stack<object> _executionStack = new Stack<Object>();

        /// <summary>
        /// Only stores the references; the stream is not rewound, so execution starts at whatever
        /// Position the caller left.
        /// </summary>
        public Executor(MemoryStream code, CompiledExpression expr)
        {
            this._code = code;
            this._expr = expr;
        }

        internal object Execute()
        {
            while(_code.Position < _code.Length)
            {
                // ReadByte cannot return -1 here because the loop guard ensures a byte remains; an
                // unlisted byte value reaches the default case and throws.
                Operation op = (Operation)_code.ReadByte();

                switch (op)
                {
                    case Operation.Add:
                    case Operation.Subtract:
                    case Operation.Multiply:
                    case Operation.Divide:
                    case Operation.And:
                    case Operation.Or:
                    case Operation.Xor:
                    case Operation.LessThan:
                    case Operation.GreaterThan:
                    case Operation.EqualTo:
                    case Operation.NotEqualTo:
                    case Operation.LessThanOrEqual:
                    case Operation.GreaterThanOrEqual:
                    case Operation.Concat:
                        // An operand underflow does not throw: the whole stack is discarded and
                        // replaced by one null, and decoding continues with the next opcode.
                        if (_executionStack.Count < 2)
                        {
                            _executionStack.Clear();
                            _executionStack.Push(null);
                        }
                        else
                        {
                            // The top of the stack is the operand pushed last, so Evaluate
                            // receives operands in push order: for code pushing 7, then 2, then
                            // Subtract, the call is Evaluate(7, 2, Subtract).
                            object left = _executionStack.Pop();
                            object right = _executionStack.Pop();
                            _executionStack.Push(GenericOperations.Evaluate(right, left, op));
                        }
                        break;
                    case Operation.Negate:
                        if (_executionStack.Count < 1)
                        {
                            _executionStack.Clear();
                            _executionStack.Push(null);
                        }
                        else
                        {
                            object right = _executionStack.Pop();

                            // Null propagates unchanged; any other value is negated as 0 minus the
                            // value, so its type handling is left to GenericOperations.
                            if (right == null)
                                _executionStack.Push(null);
                            else
                                _executionStack.Push(GenericOperations.Evaluate(0, right, Operation.Subtract));
                        }
                        break;
                    case Operation.Not:
                        if (_executionStack.Count < 1)
                        {
                            _executionStack.Clear();
                            _executionStack.Push(null);
                        }
                        else
                        {
                            object right = _executionStack.Pop();

                            // Only a boxed bool is inverted; any other value, including null,
                            // becomes null instead of throwing.
                            if (right is Boolean)
                                _executionStack.Push(!((bool)right));
                            else
                                _executionStack.Push(null);
                        }
                        break;

                    case Operation.True:
                        _executionStack.Push(true);
                        break;

                    case Operation.False:
                        _executionStack.Push(false);
                        break;

                    case Operation.Integer1:
                        // The pushed value keeps the width of its opcode: byte here, then short,
                        // int and long below, so operators may see differently typed integers.
                        _executionStack.Push(ReadBytes(1)[0]);
                        break;

                    case Operation.Integer2:
                        // BitConverter reads in the machine's byte order, so the byte code must
                        // have been written with the same order.
                        _executionStack.Push(BitConverter.ToInt16(ReadBytes(2), 0));
                        break;

                    case Operation.Integer4:
                        _executionStack.Push(BitConverter.ToInt32(ReadBytes(4), 0));
                        break;

                    case Operation.Integer8:
                        _executionStack.Push(BitConverter.ToInt64(ReadBytes(8), 0));
                        break;

                    case Operation.Single:
                        _executionStack.Push(BitConverter.ToSingle(ReadBytes(4), 0));
                        break;

                    case Operation.Double:
                        _executionStack.Push(BitConverter.ToDouble(ReadBytes(8), 0));
                        break;

                    case Operation.String1:
                        // The prefix counts bytes, not characters: a length of 6 decodes to three
                        // UTF-16 characters.
                        int length = ReadBytes(1)[0];
                        _executionStack.Push(ReadString(length));
                        break;

                    case Operation.String2:
                        length = BitConverter.ToInt16(ReadBytes(2), 0);
                        _executionStack.Push(ReadString(length));
                        break;

                    case Operation.String4:
                        length = BitConverter.ToInt32(ReadBytes(4), 0);
                        _executionStack.Push(ReadString(length));
                        break;

                    case Operation.Decimal:
                        // Array initializer elements are evaluated left to right, so the four
                        // 32-bit words are taken in stream order as the low, middle, high and
                        // flags parts that decimal(int[]) expects.
                        int[] bits = new int[] { BitConverter.ToInt32(ReadBytes(4), 0), BitConverter.ToInt32(ReadBytes(4), 0),
                                                     BitConverter.ToInt32(ReadBytes(4), 0), BitConverter.ToInt32(ReadBytes(4), 0) };
                        _executionStack.Push(new decimal(bits));
                        break;

                    case Operation.Placeholder:
                        // The placeholder index is one unsigned byte, so it ranges from 0 to 255.
                        int index = ReadBytes(1)[0];
                        _executionStack.Push(_expr.Request(index));
                        break;

                    case Operation.BoolFormat:
                        if (_executionStack.Count < 3)
                        {
                            _executionStack.Clear();
                            _executionStack.Push(null);
                        }
                        else
                        {
                            // The operands were pushed as true value, condition, false value, so
                            // they come off in reverse; the cast throws if the condition is not a
                            // boxed bool.
                            object falseVal = _executionStack.Pop();
                            object condition = _executionStack.Pop();
                            object trueVal = _executionStack.Pop();

                            _executionStack.Push((bool)condition ? trueVal : falseVal);
                        }
                        break;

                    case Operation.Format:
                        if (_executionStack.Count < 2)
                        {
                            _executionStack.Clear();
                            _executionStack.Push(null);
                        }
                        else
                        {
                            // The format string is pushed after the value. For value 3.5 and
                            // format "F2" the composite format is "{0:F2}", which gives "3.50"
                            // under a culture using a dot as the decimal separator, because
                            // String.Format uses the current culture here.
                            object formatString = _executionStack.Pop();
                            object value = _executionStack.Pop();

                            if (formatString == null)
                            {
                                _executionStack.Clear();
                                _executionStack.Push(null);
                            }
                            else
                            {
                                _executionStack.Push(String.Format("{0:" + formatString + "}", value));
                            }
                        }
                        break;

                    default:
                        // An unknown opcode means the stream cannot be decoded further, so
                        // execution stops with ExecutionException.
                        throw new ExecutionException();
                }
            }

            // Only the top value is returned; an empty code stream yields null, and anything below
            // the top is left on the stack.
            return (_executionStack.Count > 0) ? _executionStack.Pop() : null;
        }
      
        private byte[] ReadBytes(int length)
        {
            byte[] buffer = new byte[length];

            // A single Read call is expected to return every requested byte; a short read means
            // the operand runs past the end of the code.
            if (_code.Read(buffer, 0, length) != length)
                throw new ExecutionException();

            return buffer;
        }

        private string ReadString(int length)
        {
            byte[] buffer = ReadBytes(length);
            // Encoding.Unicode decodes UTF-16 little-endian, two bytes per character.
            return Encoding.Unicode.GetString(buffer);
        }
    }
}
