/*
 * Keeps a string-keyed map of filter values for query templates, using the default case-sensitive
 * string comparison. AddFilter inserts or overwrites, so the last value for a key wins. The
 * indexer returns default(TTemplateParam), such as false for bool, for a key never added, so
 * ContainsFilter is how a missing key is told apart from a stored default.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
    internal abstract class FilterIndex<TTemplateParam>
        : IFilterIndex<TTemplateParam>
    {
        public void AddFilter(string key, TTemplateParam filterValue)
        {
            if (this._filterLookup.ContainsKey(key))
                this._filterLookup[key] = filterValue;
            else
                this._filterLookup.Add(key, filterValue);
        }

        public bool ContainsFilter(string key)
        {
            return this._filterLookup.ContainsKey(key);
        }

        public TTemplateParam this[string key]
        {
            get
            {
                TTemplateParam value;
                if (this._filterLookup.TryGetValue(key, out value))
                    return value;
                return default(TTemplateParam);
            }
        }

        public int FilterCount
        {
            get { return this._filterLookup.Count; }
        }

        protected Dictionary<string, TTemplateParam> _filterLookup = new Dictionary<string, TTemplateParam>();
        protected FilterIndex() { }
    }
}
