/*
 * Extends a get-item result with a lazily created map from each reference to the items and info
 * strings recorded against it. AddReferenceInfo appends entries, grouping repeated calls for the
 * same reference into one list in call order, and GetReferenceInfoForReference reads them back.
 * Dispose empties and drops the map; after it, both methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;

namespace SourceCode.Runtime.Services.Forms
{
    [Serializable]
    class GetItemResultWithReferenceInfo : GetItemResult, IDisposable
    {
        /// <summary>
        /// Stays null until the first AddReferenceInfo call, so results that never record
        /// references allocate no dictionary.
        /// </summary>
        private Dictionary<RefBase, List<Tuple<ITypedItem, string>>> _referenceInfo = null;
        private bool disposed = false;

        public GetItemResultWithReferenceInfo() : base()
        {
        }

        public GetItemResultWithReferenceInfo(TypedItemBase result)
            : base(result)
        {
        }

        public void AddReferenceInfo(RefBase reference, ITypedItem item, string info)
        {
            if(disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if(_referenceInfo == null)
            {
                _referenceInfo = new Dictionary<RefBase, List<Tuple<ITypedItem, string>>>();
            }
            // Keys are matched by the dictionary's default equality for RefBase; a null reference
            // throws ArgumentNullException from this lookup.
            if(_referenceInfo.ContainsKey(reference))
            {
                _referenceInfo[reference].Add(new Tuple<ITypedItem, string>(item, info));
            }
            else
            {
                List<Tuple<ITypedItem, string>> tmp = new List<Tuple<ITypedItem, string>>();
                tmp.Add(new Tuple<ITypedItem, string>(item, info));
                _referenceInfo.Add(reference, tmp);
            }
        }

        public IEnumerable<Tuple<ITypedItem, string>> GetReferenceInfoForReference(RefBase reference)
        {
            if(disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if(reference == null)
            {
                throw new ArgumentNullException("reference");
            }
            // Returns the stored list itself, so later AddReferenceInfo calls for the same
            // reference show up in it; an unknown reference or a never-created map yields null,
            // not an empty sequence.
            if(_referenceInfo != null && _referenceInfo.ContainsKey(reference))
            {
                return _referenceInfo[reference];
            }
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if(!disposed)
            {
                if(disposing)
                {
                    if(_referenceInfo != null)
                    {
                        _referenceInfo.Clear();
                    }
                }
                _referenceInfo = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
