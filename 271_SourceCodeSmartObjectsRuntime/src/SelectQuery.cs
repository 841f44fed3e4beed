/*
 * Describes one parsed select query, which its constructor registers with the owning
 * SelectQueryList. It owns the ExtractSmartObjectList of its entries, two index positions passed
 * in by the caller, and a flag for a where clause. It also records join text per pair of graph
 * smart objects, under a key that ignores the order of the pair.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBroker;

namespace SourceCode.SmartObjects.Runtime
{
    internal class SelectQuery
    {
        #region SelectQuery

        /// <summary>
        /// Every query built here is added to the given list, and the entry list exists before that
        /// happens; a null list throws when Add is called on it.
        /// </summary>
        public SelectQuery(SelectQueryList selectQueryList, int endWhereIndex, int startTableIndex, bool hasWhereClause)
        {
            ExtractSmartObjects = new ExtractSmartObjectList(this);
            _selectQueryList = selectQueryList;
            _selectQueryList.Add(this);
            _autoJoins = new Dictionary<string, string>();
            _endWhereIndex = endWhereIndex;
            _startTableIndex = startTableIndex;

            _hasWhereClause = hasWhereClause;
        }

        #endregion

        #region Methods

        #region Properties

        public Dictionary<string, string> AutoJoins
        {
            get
            {
                return _autoJoins;
            }
        }

        public int EndWhereIndex
        {
            get
            {
                return _endWhereIndex;
            }
        }

        public ExtractSmartObjectList ExtractSmartObjects { get; set; }

        /// <summary>
        /// Returns false both when the entry list has been set to null and when no entry is an
        /// insert.
        /// </summary>
        public bool HasInsertSmartObject
        {
            get
            {
                if (ExtractSmartObjects == null)
                    return false;

                foreach (ExtractSmartObject extractSmartObject in ExtractSmartObjects)
                {
                    if (extractSmartObject.IsInsertSmartObject)
                        return true;
                }
                return false;
            }
        }

        public bool HasWhereClause
        {
            get
            {
                return _hasWhereClause;
            }
        }

        public SelectQueryList SelectQueryList
        {
            get
            {
                return _selectQueryList;
            }
        }

        public int StartTableIndex
        {
            get
            {
                return _startTableIndex;
            }
        }

        #endregion

        /// <summary>
        /// The first join text for a pair wins; later calls for the same pair, in either order, are
        /// ignored.
        /// </summary>
        public void AddAutoJoin(GraphSmartObject smartObject1, GraphSmartObject smartObject2, string autoJoin)
        {
            string key = GetKey(smartObject1.Name, smartObject2.Name);
            if (_autoJoins.ContainsKey(key))
                return;

            _autoJoins.Add(key, autoJoin);
        }

        /// <summary>
        /// Puts first the name that sorts later, ignoring case, then joins the upper-cased names:
        /// Orders and customers, in either order, give ORDERSCUSTOMERS.
        /// </summary>
        private static string GetKey(string smartObject1, string smartObject2)
        {
            string key;
            if (String.Compare(smartObject1, smartObject2, true, System.Globalization.CultureInfo.CurrentCulture) >= 0)
                key = smartObject1.ToUpperInvariant() + smartObject2.ToUpperInvariant();
            else
                key = smartObject2.ToUpperInvariant() + smartObject1.ToUpperInvariant();
            return key;
        }

        #endregion

        #region Fields

        private Dictionary<string, string> _autoJoins;
        private int _endWhereIndex;
        private bool _hasWhereClause;
        private SelectQueryList _selectQueryList;
        private int _startTableIndex;

        #endregion

        /// <summary>
        /// Uses the same key as AddAutoJoin, so the order of the arguments does not matter.
        /// </summary>
        internal bool ContainsAutoJoin(GraphSmartObject lhsPathObject, GraphSmartObject rhsPathObject)
        {
            return _autoJoins.ContainsKey(GetKey(lhsPathObject.Name, rhsPathObject.Name));
        }
    }
}
