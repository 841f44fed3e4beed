/*
 * Holds rows as object arrays that subclasses append to, and hands them out through the enumerator
 * in the order added; Clear empties them for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public abstract class BaseDataArray : DbArrayValue
    {
        protected readonly List<object[]> _objects = new List<object[]>();

        public BaseDataArray()
        {
            
        }

        public void Clear()
        {
            _objects.Clear();
        }

        public override IEnumerator<Object[]> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

    }
}
