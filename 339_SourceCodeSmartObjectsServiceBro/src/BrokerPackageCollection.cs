/*
 * Keeps an ordered list of BrokerPackage objects behind IList and offers a lookup by name. It also
 * carries request-level values: join details, metadata and direct execution parameters. Most
 * members pass straight through to the backing list.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.ServiceBroker
{
	internal class BrokerPackageCollection : ICollection<BrokerPackage>, IList<BrokerPackage>
	{
		#region Fields
		private List<BrokerPackage> _packages;
		private String _join;
		private String _metadata;
		private DirectExecutionParameters _directExecutionParameters;
		#endregion

		#region Constructors

		public BrokerPackageCollection()
			: this(new List<BrokerPackage>())
		{
		}

		public string JoinDetails
		{
			get { return _join; }
			set { _join = value; }
		}

		public string Metadata
		{
			get {return _metadata;}
			set {_metadata = value;}
		}

		/// <summary>
		/// Null until SetDirectExecutionParameters is called.
		/// </summary>
		public DirectExecutionParameters DirectExecutionParameters
		{
			get { return _directExecutionParameters; }
		}

		/// <summary>
		/// The given list itself becomes the backing store, so changes made through either are seen
		/// by both; null gives a new empty list.
		/// </summary>
		public BrokerPackageCollection(List<BrokerPackage> packages)
		{
			_packages = packages ?? new List<BrokerPackage>();
		}

		public void SetDirectExecutionParameters(string sqlQuery, string orderBy, string returnColumns)
		{
			// Each call replaces the whole object rather than updating the existing one.
			_directExecutionParameters = new DirectExecutionParameters();
			_directExecutionParameters.SetDirectExecutionParameters(sqlQuery, orderBy, returnColumns);
		}
		#endregion

		#region Item Methods

		#region ICollection Methods

		public void Add(BrokerPackage item)
		{
			_packages.Add(item);
		}

		public void Clear()
		{
			_packages.Clear();
		}

		public bool Contains(BrokerPackage item)
		{
			return _packages.Contains(item);
		}

		public void CopyTo(BrokerPackage[] array, int arrayIndex)
		{
			throw new Exception(string.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
		}

		public int Count
		{
			get
			{
				return _packages.Count;
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(BrokerPackage item)
		{
			return _packages.Remove(item);
		}
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through the IBrokerPackage collection.
		/// </summary>
		public IEnumerator<BrokerPackage> GetEnumerator()
		{
			return _packages.GetEnumerator();
		}

		/// <summary>
		/// The non-generic enumerator walks an array copy taken at the call, while the generic one
		/// runs over the live list.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() => _packages.ToArray().GetEnumerator();

		#endregion

		#region IList Members

		public int IndexOf(BrokerPackage item)
		{
			return _packages.IndexOf(item);
		}

		public void Insert(int index, BrokerPackage item)
		{
			_packages.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_packages.RemoveAt(index);
		}

		public BrokerPackage this[int index]
		{
			get
			{
				return _packages[index];
			}
			set
			{
				_packages[index] = value;
			}
		}

		public BrokerPackage this[string name]
		{
			get
			{
				int index = GetItemIndexByName(name);
				return _packages[index];
			}
		}

		/// <summary>
		/// Compares names ignoring case under the invariant culture and returns the first match's
		/// position, or -1 when none match; for example, "customer" finds "Customer". The string
		/// indexer uses this index.
		/// </summary>
		internal int GetItemIndexByName(string name)
		{
			for (int i = 0; i < _packages.Count; i++)
			{
				if (string.Compare(this[i].Name, name, true, CultureInfo.InvariantCulture) == 0)
				{
					return i;
				}
			}
			return -1;
		}
		#endregion

		#endregion
	}
}
