/*
 * Models joins between result tables as condition records, each naming a from side and a to side
 * by result name and property, and keeps them in a list-backed collection. Table names are not
 * stored independently: JoinCondition derives them on every read by passing the result names
 * through ServiceListsHelper.InsertBrackets, and the collection's lookups compare those derived
 * names. Lookups by a table pair, or by a table pair plus properties, accept the pair in either
 * order, so a condition from A to B also answers a query from B to A. The Contains overloads
 * compare with case-sensitive ==, while GetItemIndexByName and JoinConditions ignore case using
 * the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// One join link: the from and to result names with the property on each side, plus a Used flag
    /// that this class only stores and never reads itself.
    /// </summary>
    public class JoinCondition
    {
        private bool _used;
        /// <summary>
        /// The string fields start as empty strings rather than null, so the collection's == and
        /// string.Compare checks see empty values until the properties are set.
        /// </summary>
        private string _toresultname = string.Empty;
        private string _fromresultname = string.Empty;
        private string _totablename = string.Empty;
        private string _fromtablename = string.Empty;
        private string _toproperty = string.Empty;
        private string _fromproperty = string.Empty;

        public JoinCondition()
        {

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
        /// The getter rebuilds the value from FromResultName on every read and caches it in
        /// _fromtablename, so the value returned always follows the current FromResultName and not
        /// whatever was last assigned through the setter.
        /// </summary>
        public string FromTableName
        {
            get
            {
                _fromtablename = ServiceListsHelper.InsertBrackets(_fromresultname);
                return _fromtablename;
            }
            set
            {
                _fromtablename = value;
            }
        }
        /// <summary>
        /// Derived from ToResultName on every read, under the same rule as FromTableName.
        /// </summary>
        public string ToTableName
        {
            get
            {
                _totablename = ServiceListsHelper.InsertBrackets(_toresultname);
                return _totablename;
            }
            set
            {
                _totablename = value;
            }
        }
        public string FromProperty
        {
            get { return _fromproperty; }
            set { _fromproperty = value; }
        }
        public string ToProperty
        {
            get { return _toproperty; }
            set { _toproperty = value; }
        }
        public bool Used
        {
            get { return _used; }
            set { _used = value; }
        }
    }

    /// <summary>
    /// Collection over a List&lt;JoinCondition&gt;; Remove and IndexOf use the list's default
    /// reference equality, whereas Contains(JoinCondition) compares field values.
    /// </summary>
    public class JoinConditionCollection : ICollection<JoinCondition>
    {
        private List<JoinCondition> _joinconditions;

        public JoinConditionCollection() :
            this(new List<JoinCondition>())
        { }
        /// <summary>
        /// Adopts the supplied list itself rather than copying it, so later changes through either
        /// reference show in both; passing null gives an empty list.
        /// </summary>
        public JoinConditionCollection(List<JoinCondition> joinconditions)
        {
            if (joinconditions != null)
                _joinconditions = joinconditions;
            else
                _joinconditions = new List<JoinCondition>();
        }

        public void Add(JoinCondition item)
        {
            if (_joinconditions != null)
            {
                _joinconditions.Add(item);
            }
            else
            {
                _joinconditions = new List<JoinCondition>();
            }
        }

        public void Clear()
        {
            _joinconditions.Clear();
        }

        /// <summary>
        /// True when any condition has ResultTable as its from or to table name; the comparison is
        /// case-sensitive and runs against the derived table names, so callers must pass a name in
        /// that derived form and not a raw result name.
        /// </summary>
        public bool Contains(string ResultTable)
        {
            bool result = false;
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                if (_joinconditions[i].FromTableName == ResultTable ||
                    _joinconditions[i].ToTableName == ResultTable)
                {
                    result = true;
                }
            }

            return result;
        }
        /// <summary>
        /// Order-insensitive pair test: a stored condition with FromTableName A and ToTableName B
        /// matches both (A, B) and (B, A). Unlike GetItemIndexByName, case must match exactly.
        /// </summary>
        public bool Contains(string FromTableName, string ToTableName)
        {
            bool result = false;
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                if ((_joinconditions[i].FromTableName == FromTableName &&
                    _joinconditions[i].ToTableName == ToTableName) ||
                    (_joinconditions[i].ToTableName == FromTableName &&
                    _joinconditions[i].FromTableName == ToTableName))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches on the four join fields rather than on reference, so a distinct object with the
        /// same tables and properties counts as present. The from and to order must match here, and
        /// a null item throws once the list is non-empty.
        /// </summary>
        public bool Contains(JoinCondition item)
        {
            bool result = false;
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                if (_joinconditions[i].ToTableName == item.ToTableName &&
                    _joinconditions[i].FromTableName == item.FromTableName  &&
                    _joinconditions[i].FromProperty == item.FromProperty &&
                    _joinconditions[i].ToProperty == item.ToProperty)
                {
                    result = true;
                }
            }

            return result;
        }

        public int Count
        {
            get { return _joinconditions.Count; }
        }

        public bool Remove(JoinCondition item)
        {
            return _joinconditions.Remove(item);
        }

        /// <summary>
        /// Returns the live list enumerator, so adding or removing conditions while enumerating
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator<JoinCondition> GetEnumerator()
        {
            return _joinconditions.GetEnumerator();
        }

        /// <summary>
        /// The non-generic path enumerates a copied array, so changes to the collection made during
        /// that loop are not seen by it.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _joinconditions.ToArray().GetEnumerator();
        }

        public int IndexOf(JoinCondition item)
        {
            return _joinconditions.IndexOf(item);
        }

        public void Insert(int index, JoinCondition item)
        {
            _joinconditions.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _joinconditions.RemoveAt(index);
        }

        public JoinCondition this[int index]
        {
            get
            {
                return _joinconditions[index];
            }
            set
            {
                _joinconditions[index] = value;
            }
        }

        /// <summary>
        /// Result names are bracketed before the lookup, which compares bracketed table names; a
        /// miss gives -1 and the list indexer throws.
        /// </summary>
        public JoinCondition this[string FromResultName, string ToResultName, string FromProperty, string ToProperty]
        {
            get
            {
                int itemindex = GetItemIndexByName(ServiceListsHelper.InsertBrackets(FromResultName),
                    ServiceListsHelper.InsertBrackets(ToResultName), FromProperty, ToProperty);
                JoinCondition joincondition = _joinconditions[itemindex];
                return joincondition;
            }
        }
        /// <summary>
        /// Collects every condition that touches either table at either end, ignoring case. For
        /// tables A and B it keeps A-&gt;B, B-&gt;C and C-&gt;A alike, but not C-&gt;D. The result
        /// is a new collection holding the same JoinCondition instances, so setting Used on one of
        /// them also affects it here.
        /// </summary>
        public JoinConditionCollection JoinConditions(string FromTableName, string ToTableName)
        {
            JoinConditionCollection joinconditions = new JoinConditionCollection();
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                JoinCondition joincondition = this[i];
                if (string.Compare(_joinconditions[i].FromTableName, FromTableName,
                    true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                    string.Compare(_joinconditions[i].ToTableName, FromTableName,
                    true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                    string.Compare(_joinconditions[i].FromTableName, ToTableName,
                    true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
                    string.Compare(_joinconditions[i].ToTableName, ToTableName,
                    true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    joinconditions.Add(joincondition);
                    
                }
            }
            return joinconditions;
        }

        /// <summary>
        /// Returns the index of the first condition that has TableName at either end, ignoring
        /// case, or -1 when there is none.
        /// </summary>
        internal int GetItemIndexByName(string TableName)
        {
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                JoinCondition joincondition = this[i];
                if (string.Compare(_joinconditions[i].FromTableName, TableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 || 
                    string.Compare(_joinconditions[i].ToTableName, TableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Matches the pair in either direction, swapping the properties along with the tables: a
        /// stored condition A.x -&gt; B.y is found by (A, B, x, y) and by (B, A, y, x), but not by
        /// (B, A, x, y). Returns the first hit, or -1.
        /// </summary>
        internal int GetItemIndexByName(string FromTableName, string ToTableName, string FromProperty, string ToProperty)
        {
            for (int i = 0; i < _joinconditions.Count; i++)
            {
                JoinCondition joincondition = this[i];
                if ((string.Compare(_joinconditions[i].FromTableName, FromTableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 && 
                    string.Compare(_joinconditions[i].ToTableName, ToTableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(_joinconditions[i].FromProperty, FromProperty, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(_joinconditions[i].ToProperty, ToProperty, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0) 
                    ||
                    (string.Compare(_joinconditions[i].FromTableName, ToTableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(_joinconditions[i].ToTableName, FromTableName, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(_joinconditions[i].FromProperty, ToProperty, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0 &&
                    string.Compare(_joinconditions[i].ToProperty, FromProperty, true,
                    System.Globalization.CultureInfo.InvariantCulture) == 0))
                {
                    return i;
                }
            }
            return -1;
        }

        public void CopyTo(JoinCondition[] array, int arrayIndex)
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
    }
}
