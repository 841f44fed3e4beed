using System;
using System.Threading;

namespace SourceCode.Logging
{
    internal partial class LoggerQueue<T>
    {
        internal partial class Segment
        {
            #region Methods

            /// <summary>
            /// Takes the value at the given queue index, waiting for a producer that has claimed
            /// the slot but not yet stored its value; false when it never arrives.
            /// </summary>
            internal bool TryDequeue(long index, ref Segment segment, out T value)
            {
                Segment current = this;
                while (index < current.StartIndex && current._previous != null)
                {
                    current = current._previous;
                }
                while (index > current.EndIndex)
                {
                    current = current.EnsureNext();
                }

                long offset = index - current.StartIndex;
                DateTime limit = DateTime.UtcNow.AddSeconds(10);
                SpinWait spin = new SpinWait();
                while (!Volatile.Read(ref current._available[offset]))
                {
                    if (DateTime.UtcNow > limit)
                    {
                        value = default(T);
                        return false;
                    }
                    spin.SpinOnce();
                }

                value = current._values[offset];
                current._values[offset] = default(T);
                Interlocked.Decrement(ref current._toDequeueCount);
                segment = current;
                return true;
            }

            #endregion
        }
    }
}
