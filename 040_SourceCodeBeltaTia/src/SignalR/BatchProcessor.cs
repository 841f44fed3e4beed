/*
 * Splits a sequence into at most two consecutive batches, sized from the item count taken at
 * construction, and yields them lazily through the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    public sealed class BatchProcessor<T> : IEnumerable<IEnumerable<T>>
    {
        private IEnumerable<T> _objects;
        private int batchSize;

        public BatchProcessor(IEnumerable<T> objects)
        {
            _objects = objects;
            var src = _objects.Count() / 2;
            // Half the count plus one lets two batches cover every item: 5 items give size 3, so
            // batches of 3 and 2, while 0 items give size 1 and no batch at all.
            batchSize = src + 1;
        }

        public IEnumerator<IEnumerable<T>> GetEnumerator()
        {
            int indexer = 0;
            IEnumerable<T> currentBatch = GetBatch(indexer);

            while (currentBatch.Count() > 0)
            {
                yield return currentBatch;
                currentBatch = GetBatch(++indexer);
            }
        }

        private IEnumerable<T> GetBatch(int indexer)
        {
            return _objects.Skip(indexer * batchSize).Take(batchSize);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
