/*
 * Wraps a sequence so that any exception from its enumerator is recorded instead of thrown. Each
 * enumerator the wrapper creates gets a callback that writes the caught exception to the wrapper's
 * Exception property. A throwing MoveNext ends the loop as if the sequence were done, and a
 * throwing Current yields default(T). Failures in Reset or Dispose are only recorded. Exception
 * therefore has to be read after enumeration to tell a failure from a normal end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Deployment.Runtime
{
    internal class ExceptionEnumerable
    {
        /// <summary>
        /// Lets T be inferred from the argument instead of being written out.
        /// </summary>
        public static ExceptionEnumerable<T> Create<T>(IEnumerable<T> enumerable)
        {
            return new ExceptionEnumerable<T>(enumerable);
        }
    }

    internal class ExceptionEnumerable<T> : IEnumerable<T>
    {
        private IEnumerable<T> _enumerable;
        public Exception Exception { get; private set; }

        public ExceptionEnumerable(IEnumerable<T> enumerable)
        {
            _enumerable = enumerable;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // All enumerators from one wrapper share this property. The latest failure overwrites
            // earlier ones, and a later clean pass leaves an old exception in place.
            return new ExceptionEnumerator<T>(_enumerable.GetEnumerator(), x => Exception = x);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class ExceptionEnumerator<T> : IEnumerator<T>, IDisposable
    {
        private IEnumerator<T> _enumerator;
        private Action<Exception> _setException;

        public T Current
        {
            get
            {
                try { return _enumerator.Current; }
                catch (Exception x)
                {
                    _setException(x);
                    return default(T);
                }
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public ExceptionEnumerator(IEnumerator<T> enumerator, Action<Exception> setException)
        {
            _enumerator = enumerator;
            _setException = setException;
        }

        public bool MoveNext()
        {
            try { return _enumerator.MoveNext(); }
            catch (Exception x)
            {
                _setException(x);
                return false;
            }
        }

        public void Reset()
        {
            try { _enumerator.Reset(); }
            catch (Exception x)
            {
                _setException(x);
            }
        }

        public void Dispose()
        {
            try { _enumerator.Dispose(); }
            catch (Exception x)
            {
                _setException(x);
            }
        }
    }
}
