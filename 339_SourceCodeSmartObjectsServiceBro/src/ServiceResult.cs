/*
 * Wraps a DataTable returned by a service under a result name, with an optional service instance
 * name, guid and type, and keeps these results in a collection. ServiceResult takes the name and
 * the table in its constructor, and both can be changed afterwards. The collection finds results
 * by name: GetItemIndexByName and Remove(string) ignore case with the invariant culture, while the
 * Contains overloads compare with case-sensitive ==.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Globalization;
namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ServiceResult
    {
        private DataTable _resulttable;
        private Guid _serviceguid = Guid.Empty;
        private string _servicename = string.Empty;
        private string _servicetype = string.Empty;
        private string _serviceobject = string.Empty;
        private string _serviceobjectmethod = string.Empty;
        private string _serviceobjectversion = string.Empty;
        private string _resultname = string.Empty;

        /// <summary>
        /// The DataTable is held by reference rather than copied, so changes made to it elsewhere
        /// show through ResultTable.
        /// </summary>
        public ServiceResult(string ResultName, DataTable ResultTable)
        {
            _resultname = ResultName;
            _resulttable = ResultTable;
        }

        public string ServiceInstanceName
        {
            get
            {
                return _servicename;
            }
            set { _servicename = value; }
        }

        public Guid ServiceInstanceGuid
        {
            get
            {
                return _serviceguid;
            }
            set { _serviceguid = value; }
        }

        public string ServiceInstanceType
        {
            get
            {
                return _servicetype;
            }
            set { _servicetype = value; }
        }

        public string ResultName
        {
            get { return _resultname; }
            set { _resultname = value; }
        }

        public DataTable ResultTable
        {
            get { return _resulttable; }
            set { _resulttable = value; }
        }

    }

    public class ServiceResultCollection : ICollection<ServiceResult>
    {
        private List<ServiceResult> _resulttables;

        public ServiceResultCollection() :
            this(new List<ServiceResult>())
        { }

        /// <summary>
        /// Adopts the supplied list itself rather than copying it; passing null gives an empty
        /// list.
        /// </summary>
        public ServiceResultCollection(List<ServiceResult> resulttables)
        {
            if (resulttables != null)
                _resulttables = resulttables;
            else
                _resulttables = new List<ServiceResult>();
        }

        public void Add(ServiceResult item)
        {
            if (_resulttables != null)
            {
                _resulttables.Add(item);
            }
            else
            {
                _resulttables = new List<ServiceResult>();
            }
        }

        /// <summary>
        /// Convenience overload that builds the ServiceResult from the name and the table.
        /// </summary>
        public void Add(string ResultName, DataTable ResultTable)
        {
            if (_resulttables != null)
            {
                _resulttables.Add(new ServiceResult(ResultName, ResultTable));
            }
            else
            {
                _resulttables = new List<ServiceResult>();
            }
        }

        public void Clear()
        {
            _resulttables.Clear();
        }

        /// <summary>
        /// Case-sensitive, unlike GetItemIndexByName: with a result named Orders,
        /// Contains("orders") is false while this["orders"] finds it.
        /// </summary>
        public bool Contains(string ResultName)
        {
            bool result = false;
            for (int i = 0; i < _resulttables.Count; i++)
            {
                if (_resulttables[i].ResultName == ResultName)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches by ResultName alone, exactly, so a different object with the same name counts as
        /// present.
        /// </summary>
        public bool Contains(ServiceResult item)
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

        /// <summary>
        /// Uses List.Remove, which compares by reference, unlike Contains(ServiceResult).
        /// </summary>
        public bool Remove(ServiceResult item)
        {
            return _resulttables.Remove(item);
        }

        /// <summary>
        /// Removes every case-insensitive match; the i-- steps back after RemoveAt so the element
        /// that shifted into slot i is checked too.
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

        public IEnumerator<ServiceResult> GetEnumerator()
        {
            return _resulttables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _resulttables.ToArray().GetEnumerator();
        }

        public int IndexOf(ServiceResult item)
        {
            return _resulttables.IndexOf(item);
        }

        public void Insert(int index, ServiceResult item)
        {
            _resulttables.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _resulttables.RemoveAt(index);
        }

        public ServiceResult this[int index]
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
        /// The name must exist. On a miss the -1 reaches the list indexer, which throws
        /// ArgumentOutOfRangeException, unlike JoinTableCollection's string indexer, which returns
        /// null.
        /// </summary>
        public ServiceResult this[string ResultName]
        {
            get
            {
                int itemindex = GetItemIndexByName(ResultName);
                ServiceResult serviceresult = _resulttables[itemindex];
                return serviceresult;
            }
        }

        /// <summary>
        /// Returns the index of the first result whose name matches, ignoring case, or -1 when
        /// there is none.
        /// </summary>
        internal int GetItemIndexByName(string ResultName)
        {
            for (int i = 0; i < _resulttables.Count; i++)
            {
                ServiceResult serviceresult = this[i];
                if (string.Compare(_resulttables[i].ResultName, ResultName, true,
                    CultureInfo.InvariantCulture) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public void CopyTo(ServiceResult[] array, int arrayIndex)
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
