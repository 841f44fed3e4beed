/*
 * A multi-producer, multi-consumer queue that keeps items in a chain of fixed-size segments
 * addressed by ever-growing global indexes. Enqueue claims the next tail index atomically, finds
 * or creates the segment covering it, stores the value, then raises the count, which sets a
 * manual-reset event when the queue becomes non-empty. TryDequeue first reserves an item by
 * lowering the count, then claims the next head index and reads it from the head segment. It moves
 * the head segment forward and unlinks drained segments behind it. _headSegment and _tailSegment
 * only move forward, through compare-and-exchange.
 */
using System;
using System.Threading;

namespace SourceCode.Logging
{
    internal partial class LoggerQueue<T> : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Every later segment copies the size of the one before it, so 100 here sets the size for
        /// the whole chain.
        /// </summary>
        internal LoggerQueue() : this(100) { }

        internal LoggerQueue(int capacity)
        {
            // The first segment covers global indexes 0 to capacity - 1, e.g. 0..99 by default,
            // and is both head and tail.
            _headSegment = new Segment(capacity);
            _headSegment.StartIndex = 0;
            _headSegment.EndIndex = capacity - 1;
            _tailSegment = _headSegment;
            _tail = 0;
            _head = 0;
            _waitHandle = new ManualResetEvent(false);
        }

        #endregion

        #region Properties

        public long Count
        {
            // Interlocked.Read keeps the 64-bit read atomic on 32-bit platforms.
            get { return Interlocked.Read(ref _count); }
        }

        public WaitHandle WaitHandle
        {
            // Set while the count is above zero and reset when a dequeue takes it to zero, so
            // consumers can block on it instead of polling.
            get { return _waitHandle; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Atomically increments the tail of queue and adds the value to the queue
        /// </summary>
        /// <param name="value">(required) value to be added</param>
        internal void Enqueue(T value)
        {
            if (_disposed == 1)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            // Increment returns the new value, so subtracting one gives each caller a distinct
            // zero-based index: first enqueue 0, second 1, even under races.
            long tail = Interlocked.Increment(ref _tail) - 1;
            // The snapshot may lag the real tail; Segment.Enqueue walks from it and reports the
            // segment it wrote into through s.
            Segment s = _tailSegment;
            s.Enqueue(tail, ref s, value);
            MoveForward(ref _tailSegment, s);
            // The count rises only after the value is stored, so every unit a consumer reserves
            // stands for a finished write.
            IncrementCount();

        }

        internal bool TryDequeue(out T value)
        {
            if (_disposed == 1)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            value = default(T);
            // Quick exit for an empty queue; DecrementCount repeats the check atomically.
            if (_count <= 0)
            {
                return false;
            }

            // Reserving a count unit before claiming a head index means claimed head indexes never
            // outnumber completed enqueues.
            if (DecrementCount())
            {
                long head = Interlocked.Increment(ref _head) - 1;
                Segment s = null;
                if (!_headSegment.TryDequeue(head, ref s, out value))
                {
                    // A count unit is already spent here, so a failed read cannot simply return
                    // false.
                    throw new TimeoutException();
                }
                // Trimming runs only when this call moved the head onto a later segment.
                if (MoveForward(ref _headSegment, s))
                {
                    Trim();
                }
                return true;
            }
            else
            {
                return false;
            }
            
        }

        /// <summary>
        /// Atomically moves the segment field on to s when s starts later; false when it already
        /// stands at s or beyond.
        /// </summary>
        private static bool MoveForward(ref Segment segment, Segment s)
        {
            Segment current = segment;
            // Segments compare by StartIndex: with the field at 0..99 and s at 100..199, s is
            // swapped in; if another thread already installed 100..199 or later, it returns false.
            // A lost exchange retries against the winner.
            while (s.StartIndex > current.StartIndex)
            {
                Segment seen = Interlocked.CompareExchange(ref segment, s, current);
                if (seen == current)
                {
                    return true;
                }
                current = seen;
            }
            return false;
        }

        private void Trim()
        {
            // Walks backward from the segment behind the head, unlinking each one whose
            // ToDequeueCount and whose successor's are both zero.
            Segment last = _headSegment.Previous;

            // One trimmer at a time; a thread that finds the flag set skips trimming instead of
            // waiting.
            if (Interlocked.CompareExchange(ref _busyTrimming, 1, 0) == 0)
            {
                try
                {
                    do
                    {
                        // Neighbours are read before Trim clears this segment's links, so the walk
                        // can keep going backward.
                        Segment beforeLast = last.Previous;
                        Segment after = last.Next;
                        if (last.ToDequeueCount == 0 && after != null && after.ToDequeueCount == 0)
                        {
                            last.Trim();
                        }
                        last = beforeLast;
                    } while (last != null);
                }
                finally
                {
                    Interlocked.Exchange(ref _busyTrimming, 0);
                }
            }
        }
        
        private bool DecrementCount()
        {
            long initialCount, newCount;
            do
            {
                // A count of 0 gives newCount -1, which leaves the loop without writing and makes
                // the method return false.
                initialCount = _count;
                newCount = initialCount - 1;
                if (newCount < 0)
                {
                    break;
                }
            } while (Interlocked.CompareExchange(ref _count, newCount, initialCount) != initialCount);

            // Only the thread that flips the flag from 1 to 0 resets the event.
            if (_waitHandleSignaled == 1 && newCount <= 0 && Interlocked.CompareExchange(ref _waitHandleSignaled, 0, 1) == 1)
            {
                _waitHandle.Reset();
                // An item added while the flag was still set must not be left behind an unsignaled event.
                if (Interlocked.Read(ref _count) > 0)
                {
                    Interlocked.Exchange(ref _waitHandleSignaled, 1);
                    _waitHandle.Set();
                }
            }

            if (newCount < 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void IncrementCount()
        {
            long result = Interlocked.Increment(ref _count);
            // Only the flag's 0-to-1 transition calls Set, e.g. the enqueue raising the count from
            // 0 to 1.
            if (_waitHandleSignaled == 0 && result > 0 && Interlocked.CompareExchange(ref _waitHandleSignaled, 1, 0) == 0)
            {
                _waitHandle.Set();
            }
        }

        #region Dispose

        void IDisposable.Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Only the first Dispose call releases the event; later calls return at once.
            int clean = Interlocked.CompareExchange(ref _disposed, 1, 0);
            if (clean == 1)
            {
                return;
            }

            if (disposing)
            {
                if (_waitHandle != null)
                {
                    _waitHandle.Dispose();
                }
            }
        }

        #endregion

        #endregion

        #region Fields
        
        long _count;
        Segment _headSegment;
        Segment _tailSegment;
        /// <summary>
        /// Next global indexes to claim; both only grow.
        /// </summary>
        long _head;
        long _tail;
        EventWaitHandle _waitHandle;
        /// <summary>
        /// Mirrors whether _waitHandle is set, so the event is touched only on state changes.
        /// </summary>
        int _waitHandleSignaled;
        int _busyTrimming;
        volatile int _disposed = 0;

        #endregion

        #region UserDefinedClasses

        internal partial class Segment
        {
            #region Constructor

            internal Segment(long capacity)
            {
                _enqueuedCount = 0;
                _toDequeueCount = capacity;
                // A slot's index is claimed before its value is stored; _available marks slots
                // whose value is written.
                _available = new bool[capacity];
                _values = new T[capacity];
            }

            #endregion

            #region Properties

            internal long StartIndex
            {
                get;
                set;
            }

            internal long EndIndex
            {
                get;
                set;
            }

            internal Segment Previous
            {
                get
                {
                    return _previous;
                }
                set
                {
                    _previous = value;
                }
            }

            internal Segment Next
            {
                get
                {
                    return _next;
                }
                set
                {
                    _next = value;
                }
            }

            internal long ToDequeueCount
            {
                get
                {
                    return Interlocked.Read(ref _toDequeueCount);
                }
            }
            #endregion

            #region Methods

            internal void Enqueue(long index, ref Segment segment, T value)
            {
                Segment current = this;
                // Steps back while the index falls before this segment, stopping at the oldest
                // linked one.
                while (index < current.StartIndex && current._previous != null)
                {
                    current = current._previous;
                }

                // Capacity 100 and index 150 moves from 0..99 to a created 100..199.
                while (index > current.EndIndex)
                {
                    current = current.EnsureNext();
                }

                if (index >= current.StartIndex && index <= current.EndIndex)
                {
                    // Index 150 in 100..199 lands in slot 50.
                    long offset = index - current.StartIndex;
                    current._values[offset] = value;
                    current._available[offset] = true;
                    Interlocked.Increment(ref current._enqueuedCount);
                    segment = current;
                    return;
                }
                throw new InvalidOperationException("SegmentForIndexNotFound");
            }

            internal Segment EnsureNext()
            {
                while (_next == null)
                {
                    // The flag lets exactly one thread build the next segment; the others spin
                    // until _next appears.
                    if (Interlocked.CompareExchange(ref _nextCreated, 1, 0) == 0)
                    {
                        // Same size, continuing the range: after 0..99 comes 100..199.
                        long size = this.EndIndex - this.StartIndex + 1;
                        Segment newn = new Segment(size);
                        newn.StartIndex = this.EndIndex + 1;
                        newn.EndIndex = this.EndIndex + size;
                        newn.Previous = this;
                        this._next = newn;
                        continue;
                    }
                    //Uninitialized... must wait until it is; essentially this should not live long enough to ever spin.
                    Thread.SpinWait(10);
                }
                return _next;
            }

            internal void Trim()
            {
                // Joins the neighbours around this segment, then clears its own links.
                if (_next != null)
                {
                    _next._previous = _previous;
                }
                if (_previous != null)
                {
                    _previous._next = _next;
                }

                _previous = null;
                _next = null;
            }

            #endregion

            #region Fields
            
            int _nextCreated;
            long _enqueuedCount;
            long _toDequeueCount;
            bool[] _available;
            Segment _previous;
            Segment _next;
            T[] _values;
            #endregion

        }

        #endregion

    }
}
