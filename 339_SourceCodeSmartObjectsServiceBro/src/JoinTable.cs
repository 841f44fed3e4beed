/*
 * Describes the tables that take part in a join and keeps them in a collection addressed by
 * position, by result name or by a from/to pair of result names. A JoinTable's table names depend
 * on the TableType fixed at construction: for TableType.Transaction the TableName, FromTableName
 * and ToTableName getters derive their values from the matching result names through
 * ServiceListsHelper.InsertBrackets, while other types return whatever was assigned. Name lookups
 * in the collection ignore case with the invariant culture, but the Contains overloads use
 * case-sensitive ==. Disposing the collection disposes every table, which empties its strings and
 * condition list, and then drops the list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// One table in a join, carrying its object identity, result name, join type, condition strings
    /// and the result names it joins from and to; From and Used are flags this class only stores.
    /// </summary>
    public class JoinTable : IDisposable
    {
        private JoinType _jointype;
        private TableType _tabletype;
        private bool _from;
        private bool _used;
        private Guid _objectguid = Guid.Empty;
        private string _objectname = string.Empty;
        private string _resultname = string.Empty;
        /// <summary>
        /// Conditions starts as an empty list, and the setter replaces it by reference, so Dispose
        /// clears whichever list was last assigned, including one that is still held elsewhere.
        /// </summary>
        private List<string> _conditions = new List<string>();
        private string _tablename = string.Empty;
        private string _toresultname = string.Empty;
        private string _fromresultname = string.Empty;
        private string _totablename = string.Empty;
        private string _fromtablename = string.Empty;

        /// <summary>
        /// TableType has no setter, so it decides for the object's whole lifetime whether table
        /// names are derived or stored.
        /// </summary>
        public JoinTable(TableType TableType)
        {
            _tabletype = TableType;
        }

        ~JoinTable()
        {

        }

        public string ObjectName
        {
            get { return _objectname; }
            set { _objectname = value; }
        }

        public Guid ObjectGuid
        {
            get { return _objectguid; }
            set { _objectguid = value; }
        }

        public string ResultName
        {
            get { return _resultname; }
            set { _resultname = value; }
        }

        public bool From
        {
            get { return _from; }
            set { _from = value; }
        }
        /// <summary>
        /// For Transaction tables each read overwrites _tablename from ResultName, so an assigned
        /// value is only returned for other table types.
        /// </summary>
        public string TableName
        {
            get
            {
                if (_tabletype == TableType.Transaction)
                {
                    _tablename = ServiceListsHelper.InsertBrackets(_resultname);
                }
                return _tablename;

            }
            set
            {
                _tablename = value;
            }
        }

        public List<string> Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }

        public JoinType JoinType
        {
            get { return _jointype; }
            set { _jointype = value; }
        }

        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }
        public string FromResultName
        {
            get { return _fromresultname; }
            set { _fromresultname = value; }
        }
        public string ToResultName
        {
            get { return _toresultname; }
            set { _toresultname = value; }
        }
        /// <summary>
        /// Follows the same rule as TableName, deriving the value from FromResultName for
        /// Transaction tables.
        /// </summary>
        public string FromTableName
        {
            get
            {

                if (_tabletype == TableType.Transaction)
                {
                    _fromtablename = ServiceListsHelper.InsertBrackets(_fromresultname);
                }
                return _fromtablename;
            }
            set
            {
                _fromtablename = value;
            }
        }
        /// <summary>
        /// Derived from ToResultName under the same Transaction-only rule.
        /// </summary>
        public string ToTableName
        {
            get
            {

                if (_tabletype == TableType.Transaction)
                {
                    _totablename = ServiceListsHelper.InsertBrackets(_toresultname);
                }
                return _totablename;
            }
            set
            {
                _totablename = value;
            }
        }

        /// <summary>
        /// Resets the strings to empty and clears the conditions list in place. The object stays
        /// usable afterwards, and ObjectGuid, the flags and JoinType keep their values.
        /// </summary>
        public void Dispose()
        {
           _objectname = string.Empty;
            _resultname = string.Empty;
            _tablename = string.Empty;
            _toresultname = string.Empty;
            _fromresultname = string.Empty;
            _totablename = string.Empty;
            _fromtablename = string.Empty;
            if (_conditions != null)
            {
                _conditions.Clear();
            }
        }
    }

    /// <summary>
    /// List-backed collection of join tables; Remove(JoinTable) and IndexOf use reference equality,
    /// while the name-based members compare result names.
    /// </summary>
    public class JoinTableCollection : ICollection<JoinTable>, IDisposable
    {
        private List<JoinTable> _resulttables;

        ~JoinTableCollection()
        {

        }

        public JoinTableCollection() :
            this(new List<JoinTable>())
        { }

        /// <summary>
        /// Adopts the supplied list itself rather than copying it; passing null gives an empty
        /// list.
        /// </summary>
        public JoinTableCollection(List<JoinTable> resulttables)
        {
            if (resulttables != null)
                _resulttables = resulttables;
            else
                _resulttables = new List<JoinTable>();
        }

        public void Add(JoinTable item)
        {
            if (_resulttables != null)
            {
                _resulttables.Add(item);
            }
            else
            {
                _resulttables = new List<JoinTable>();
            }
        }

        public void Clear()
        {
            _resulttables.Clear();
        }

        /// <summary>
        /// Checks ToResultName only, case-sensitively, so a table that carries the name only as
        /// FromResultName or ResultName does not count.
        /// </summary>
        public bool Contains(string ToResultName)
        {
            bool result = false;
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (_resulttables[i].ToResultName == ToResultName)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Order-insensitive test on the from and to result names, so (A, B) also finds a table
        /// stored as B -&gt; A; case must match exactly.
        /// </summary>
        public bool Contains(string FromResultName, string ToResultName)
        {
            bool result = false;
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if ((_resulttables[i].FromResultName == FromResultName &&
                    _resulttables[i].ToResultName == ToResultName) ||
                    (_resulttables[i].ToResultName == FromResultName &&
                    _resulttables[i].FromResultName == ToResultName))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Reports a match when any table shares item's ResultName exactly, whatever its other
        /// fields hold.
        /// </summary>
        public bool Contains(JoinTable item)
        {
            bool result = false;
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (_resulttables[i].ResultName == item.ResultName)
                {
                    result = true;
                }
            }

            return result;
        }

        public int Count
        {
            get { return _resulttables.Count; }
        }

        public bool Remove(JoinTable item)
        {
            return _resulttables.Remove(item);
        }

        /// <summary>
        /// Removes every case-insensitive match, not just the first. The i-- steps back after
        /// RemoveAt so that the element which slid into slot i is checked too. With names a, A, b
        /// and ResultName a, both a and A are removed and b stays.
        /// </summary>
        public bool Remove(string ResultName)
        {
            bool result = false;
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (string.Compare(_resulttables[i].ResultName, ResultName, true,
                    CultureInfo.InvariantCulture) == 0)
                {
                    _resulttables.RemoveAt(i--);
                    result = true;
                }
            }

            return result;
        }

        public IEnumerator<JoinTable> GetEnumerator()
        {
            return _resulttables.GetEnumerator();
        }

        /// <summary>
        /// Enumerates a copied array, so this loop does not see changes made to the collection
        /// while it runs.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _resulttables.ToArray().GetEnumerator();
        }

        public int IndexOf(JoinTable item)
        {
            return _resulttables.IndexOf(item);
        }

        public void Insert(int index, JoinTable item)
        {
            _resulttables.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _resulttables.RemoveAt(index);
        }

        public JoinTable this[int index]
        {
            get
            {
                return _resulttables[index];
            }
            set
            {
                _resulttables[index] = value;
            }
        }

        /// <summary>
        /// The lookup goes through GetFromItemIndexByName, so it matches ToResultName or
        /// FromResultName rather than the table's own ResultName. It returns the first table linked
        /// that way, or null when there is none.
        /// </summary>
        public JoinTable this[string ResultName]
        {
            get
            {
                int itemindex = GetFromItemIndexByName(ResultName);
                if (itemindex == -1)
                {
                    return null;
                }
                JoinTable resulttable = _resulttables[itemindex];
                return resulttable;
            }
        }
        
        /// <summary>
        /// Finds the table joining the two result names in either order, ignoring case, and returns
        /// null when there is none.
        /// </summary>
        public JoinTable this[string FromResultName, string ToResultName]
        {
            get
            {
                int itemindex = GetItemIndexByName(FromResultName, ToResultName);
                if (itemindex != -1)
                {
                    JoinTable resulttable = _resulttables[itemindex];
                    return resulttable;
                }
                return null;
            }
        }

        /// <summary>
        /// Matches the table's own ResultName, ignoring case, and returns -1 on a miss.
        /// </summary>
        internal int GetItemIndexByName(string ResultName)
        {
            for (int i = 0; i < _resulttables.Count; i++)
            {
                JoinTable resulttable = this[i];
                if (string.Compare(_resulttables[i].ResultName, ResultName, true,
                    CultureInfo.InvariantCulture) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the index of the first table whose ToResultName or FromResultName equals the
        /// name, ignoring case; the single-string indexer relies on it.
        /// </summary>
        internal int GetFromItemIndexByName(string ResultName)
        {
            for (int i = 0; i < _resulttables.Count; i++)
            {
                JoinTable resulttable = this[i];
                if (string.Compare(_resulttables[i].ToResultName, ResultName, true,
                    CultureInfo.InvariantCulture) == 0 || string.Compare(_resulttables[i].FromResultName,ResultName,true,CultureInfo.InvariantCulture)==0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Matches the pair in either direction, ignoring case: a table stored as A -&gt; B is
        /// found by (A, B) and by (B, A). Returns the first hit, or -1.
        /// </summary>
        internal int GetItemIndexByName(string FromResultName, string ToResultName)
        {
            for (int i = 0; i < _resulttables.Count; i++)
            {
                JoinTable resulttable = this[i];
                if ((string.Compare(_resulttables[i].FromResultName, FromResultName, true,
                    CultureInfo.InvariantCulture) == 0 && 
                    string.Compare(_resulttables[i].ToResultName, ToResultName, true, CultureInfo.InvariantCulture) == 0) ||
                    (string.Compare(_resulttables[i].FromResultName, ToResultName, true,
                    CultureInfo.InvariantCulture) == 0 && 
                    string.Compare(_resulttables[i].ToResultName, FromResultName, true, CultureInfo.InvariantCulture) == 0))
                {
                    return i;
                }
            }
            return -1;
        }

        public void CopyTo(JoinTable[] array, int arrayIndex)
        {
            throw new Exception(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                BrokerResource.ErrorNotImplemented));
        }

        public bool IsReadOnly
        {
            get
            {
                throw new Exception(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    BrokerResource.ErrorNotImplemented));
            }
        }

        /// <summary>
        /// Each table's Dispose runs before the list is cleared and set to null. Afterwards Count,
        /// Clear, the indexers and enumeration throw NullReferenceException, so the collection must
        /// not be used after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_resulttables != null)
            {
                foreach (JoinTable item in _resulttables)
                {
                    item.Dispose();
                }
                _resulttables.Clear();
                _resulttables = null;
            }
        }
    }
}
