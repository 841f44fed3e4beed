/*
 * Wraps V1 expression byte code. The first byte is the result type and the second is the
 * placeholder count. Run skips those two bytes and hands the rest of the stream, together with
 * this object, to an Executor. Request fetches a placeholder value by index through the
 * RequestPlaceholder event, then unwraps single-item arrays and joins multi-item lists into one
 * string.
 */
using System.IO;
using System.Collections;
using System;
using System.Text;
using SourceCode.Expressions.Sceil;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
    internal class CompiledExpression
    {
        #region Class Connstructor
        public CompiledExpression(byte[] code)
        {
            if (code == null)
                throw new ArgumentNullException("code");

            if (code.Length < 2)
                throw new ArgumentOutOfRangeException("code");

            _code = code;

            // Byte 0 is cast straight to ResultType and byte 1 becomes the placeholder count, so
            // the count can only range from 0 to 255.
            _resultType = (ResultType)_code[0];
            _placeholderCount = _code[1];
        }

        #endregion 
        
        #region Public Properties
        /// <summary>
        /// Specifies the resultant type of the expression once successfully resolved.
        /// </summary>
        public ResultType ResultType
        {
            get { return _resultType; }
        }

        /// <summary>
        /// Returns the placeholder count of the expression. 
        /// </summary>
        public int PlaceholderCount
        {
            get { return _placeholderCount; }
        }

        #endregion


        #region Private Properties

        private byte[] _code;
        private ResultType _resultType;
        private int _placeholderCount;

        #endregion

        #region Event Handling

        public event EventHandler<PlaceholderRequestEventArgs> RequestPlaceholder;

        #endregion

        /// <summary>
        /// Runs the expression. 
        /// </summary>
        /// <returns>The resultant value.</returns>
        public object Run()
		{
            using (MemoryStream ms = new MemoryStream(_code))
            {
                // These are the two header bytes the constructor has already decoded; skipping
                // them makes the Executor start reading just after the header.
                ms.ReadByte();
                ms.ReadByte();

                Executor executor = new Executor(ms, this);
                return executor.Execute();
            }
		}

        /// <summary>
        /// Returns null when no handler is attached; otherwise the handler sets e.Value, which is
        /// flattened by DeferenceArray before it is returned.
        /// </summary>
        internal object Request(int index)
        {
            if (RequestPlaceholder != null)
            {
                PlaceholderRequestEventArgs  e = new PlaceholderRequestEventArgs(index);
                RequestPlaceholder(this, e);
                return DeferenceArray(e.Value);
            }
            return null;
        }

        /// <summary>
        /// Unwraps lists of one item, returns null for an empty list and concatenates the flattened
        /// items of longer lists. For example, a one-item array holding ["a","b"] gives "ab". After
        /// the first level, only arrays are unwrapped further.
        /// </summary>
        private object DeferenceArray(object p)
        {
            IList list = p as IList;

            while (list != null)
            {
                if (list.Count == 1)
                {
                    p = list[0];
                    list = p as Array;
                }
                else if (list.Count == 0)
                {
                    return null;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (object item in list)
                    {
                        sb.Append(DeferenceArray(item));
                    }

                    return sb.ToString();
                }
            }

            return p;
        }
    }
}
