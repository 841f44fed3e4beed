/*
 * Holds the extracted smart object entries of one SelectQuery in insertion order and answers
 * questions about them. It offers lists of their aliases, method names and smart object names,
 * built fresh on each call. It also finds entries by name through each entry's Compare and selects
 * entries by smart object name, ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBroker;

namespace SourceCode.SmartObjects.Runtime
{
    internal class ExtractSmartObjectList : IEnumerable
    {
        #region ExtractSmartObjectList

        public ExtractSmartObjectList(SelectQuery selectQuery)
        {
            _selectQuery = selectQuery;
        }

        #endregion

        #region Methods

        #region Properties

        /// <summary>
        /// A new list on each call, with one alias per entry in order, including null ones.
        /// </summary>
        public List<string> AliasNames
        {
            get
            {
                List<string> aliasNames = new List<string>();
                foreach (ExtractSmartObject extractSO in _extractSmartObjects)
                {
                    aliasNames.Add(extractSO.Alias);
                }
                return aliasNames;
            }
        }

        public int Count
        {
            get
            {
                return _extractSmartObjects.Count;
            }
        }

        /// <summary>
        /// A new list on each call, with one method name per entry, in order.
        /// </summary>
        public List<string> MethodNames
        {
            get
            {
                List<string> methodNames = new List<string>();
                foreach (ExtractSmartObject extractSO in _extractSmartObjects)
                {
                    methodNames.Add(extractSO.MethodName);
                }
                return methodNames;
            }
        }

        public SelectQuery SelectQuery
        {
            get
            {
                return _selectQuery;
            }
        }

        /// <summary>
        /// Skips entries with a null or empty name, so the result can be shorter than Count: three
        /// entries with one unnamed give two names.
        /// </summary>
        public List<string> SmartObjectNames
        {
            get
            {
                List<string> smartObjectNames = new List<string>();
                foreach (ExtractSmartObject extractSO in _extractSmartObjects)
                {
                    if (!String.IsNullOrEmpty(extractSO.SmartObjectName))
                        smartObjectNames.Add(extractSO.SmartObjectName);
                }
                return smartObjectNames;
            }
        }

        #endregion

        #region Indexers

        public ExtractSmartObject this[int index]
        {
            get
            {
                return _extractSmartObjects[index];
            }
            set
            {
                _extractSmartObjects[index] = value;
            }
        }

        /// <summary>
        /// Returns the first entry whose Compare accepts the name. It returns null for a null or
        /// empty name, or when nothing matches; there is no setter by name.
        /// </summary>
        public ExtractSmartObject this[string name]
        {
            get
            {
                if (String.IsNullOrEmpty(name))
                    return null;

                foreach (ExtractSmartObject extractSmartObject in this)
                {
                    if (extractSmartObject.Compare(name))
                        return extractSmartObject;
                }
                return null;
            }
        }

        #endregion

        public void Add(ExtractSmartObject item)
        {
            _extractSmartObjects.Add(item);
        }

        public void Clear()
        {
            _extractSmartObjects.Clear();
        }

        public bool Contains(ExtractSmartObject item)
        {
            return _extractSmartObjects.Contains(item);
        }

        /// <summary>
        /// True exactly when the name indexer finds an entry.
        /// </summary>
        public bool Contains(string extractSmartObjectName)
        {
            if (this[extractSmartObjectName] == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Compares ordinally, ignoring case; String.Compare treats two nulls as equal, so a null
        /// argument finds an entry with a null name.
        /// </summary>
        public bool ContainsSmartObjectName(string graphSmartObjectName)
        {
            foreach (ExtractSmartObject extractSmartObject in this)
            {
                if (String.Compare(extractSmartObject.SmartObjectName, graphSmartObjectName, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        #region GetEnumerator

        public IEnumerator<ExtractSmartObject> GetEnumerator()
        {
            return _extractSmartObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)_extractSmartObjects.GetEnumerator();
        }

        #endregion

        #endregion

        #region Fields

        private SelectQuery _selectQuery;
        /// <summary>
        /// Created together with the object, so Add and the indexers work at once.
        /// </summary>
        private List<ExtractSmartObject> _extractSmartObjects = new List<ExtractSmartObject>();

        #endregion

        /// <summary>
        /// For each requested name in order, takes the first entry with that name, ignoring case,
        /// that has not already been chosen, so repeated names pick distinct entries. For example,
        /// entries A and B both named Cust and the request {"cust", "CUST"} give [A, B]. Names with
        /// no match add nothing.
        /// </summary>
        internal List<ExtractSmartObject> GetSmartObjects(string[] soObjectNames)
        {
            List<ExtractSmartObject> listSO = new List<ExtractSmartObject>();
            foreach (string sName in soObjectNames)
            {
                foreach (ExtractSmartObject esO in this)
                {
                    if (string.Compare(esO.SmartObjectName, sName, StringComparison.OrdinalIgnoreCase) == 0 && !listSO.Contains(esO))
                    {
                        listSO.Add(esO);
                        break;
                    }
                }
            }
            return listSO;
        }
    }
}
