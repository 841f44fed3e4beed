using System;
using System.Collections.Generic;
using System.Globalization;

namespace SourceCode.SmartObjects.ServiceBroker
{
	public class Credential
	{
		#region Private Members
		private String _provider = String.Empty;
		private Guid _instance = Guid.Empty;
		private String _user = String.Empty;
		private String _password = String.Empty;
		private String _extra = String.Empty;
		private String _filter = String.Empty;
		#endregion

		#region Constructors
		public Credential()
		{
		}

		public Credential(String Provider, String User, String Pass)
		{
			// Service instance, extra and filter keep their empty defaults with this constructor.
			_provider = Provider;
			_user = User;
			_password = Pass;
		}
		#endregion
		

		#region Properties
		/// <summary>
		/// Gets / sets the Provider for this instance.
		/// </summary>
		public String Provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		public Guid ServiceInstance
		{
			get { return _instance; }
			set { _instance = value; }
		}

		/// <summary>
		/// Gets / sets the User for this instance.
		/// </summary>
		public String User
		{
			get { return _user; }
			set { _user = value; }
		}

		/// <summary>
		/// Gets / sets the Password for this instance.
		/// </summary>
		public String Password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// Gets / sets the Extra.
		/// </summary>
		public String Extra
		{
			get { return _extra; }
			set { _extra = value; }
		}		

		#endregion

		#region Overrides
		/// <summary>
		/// Overridden for debugging purposes.
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			return Provider;
		}

		/// <summary>
		/// Converts the instance to an XML fragment (username, password and extra).
		/// </summary>
		/// <returns></returns>
		public String ToXml()
		{
			// Values are escaped so that markup characters in them stay as text.
			return "<username>" + System.Security.SecurityElement.Escape(this.User) + "</username><password>" + System.Security.SecurityElement.Escape(this.Password) + "</password><extra>" + System.Security.SecurityElement.Escape(this.Extra) + "</extra>";
		}
		#endregion

		#region Public Methods
		
		/// <summary>
		/// Nulls out the chosen parameters.
		/// </summary>
		public void Clear()
		{
			// Extra is left as it was; only user and password become null.
			this.User = null;
			this.Password = null;
		}
		#endregion
	}

	/// <summary>
	/// A collection of Credential objects.
	/// </summary>
	public class CredentialSet : ICollection<Credential>
	{
		private List<Credential> _credentials;

		/// <summary>
		/// Initializes a new instance of the CredentialSet class.
		/// </summary>
		public CredentialSet()
			: this(new List<Credential>())
		{ }
		
		/// <summary>
		/// Initializes a new instance of the CredentialSet class by using a supplied list.
		/// </summary>
		/// <param name="credentials"></param>
		public CredentialSet(List<Credential> credentials)
		{
			// The supplied list is kept, not copied, so changes to it show in the set; null gives
			// an empty list.
			_credentials = (credentials != null ? credentials : new List<Credential>());			
		}

		/// <summary>
		/// Adds a Credential to the collection.
		/// </summary>
		/// <param name="item"></param>
		public void Add(Credential item)
		{
			// When the list is null the credential is dropped; only the list is created.
			if (_credentials == null)
			{
				_credentials = new List<Credential>();
				return;
			}

			_credentials.Add(item);
		}

		/// <summary>
		/// Adds a Credential to the collection.
		/// </summary>
		/// <param name="Provider"></param>
		/// <param name="User"></param>
		/// <param name="Pass"></param>
		public void Add(String Provider, String User, String Pass)
		{
			if (_credentials == null)
			{
				_credentials = new List<Credential>();
				return;
			}

			_credentials.Add(new Credential(Provider, User, Pass));
		}

		/// <summary>
		/// Clears all Credentials from the collection.
		/// </summary>
		public void Clear()
		{
			_credentials.Clear();
		}

		/// <summary>
		/// Determines whether a Provider Credential is contained in the collection.
		/// </summary>
		/// <param name="Provider"></param>
		/// <returns>True if found, False if not.</returns>
		public bool Contains(String Provider)
		{
			bool found = false;

			for (int i = 0; i < _credentials.Count; i++)
			{
				// This match is ordinal and case-sensitive, while Remove and the indexer ignore
				// case, so they can disagree on the same name.
				if (_credentials[i].Provider == Provider)
				{
					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Determines whether a Broker instance Credential is contained in the collection.
		/// </summary>
		/// <param name="ServiceInstance"></param>
		/// <returns>True if found, False if not.</returns>
		public bool Contains(Guid ServiceInstance)
		{
			bool found = false;

			for (int i = 0; i < _credentials.Count; i++)
			{
				if (_credentials[i].ServiceInstance == ServiceInstance)
				{
					found = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Determines whether a Credential is contained in the collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns>True if found, False if not.</returns>
		public bool Contains(Credential item)
		{
			return _credentials.Contains(item);
		}

		/// <summary>
		/// Returns the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return _credentials.Count; }
		}

		/// <summary>
		/// Removes Credentials that match the Credential specified.
		/// </summary>
		/// <param name="item">A Credential object containing the criteria to search for credential
		/// objects to remove.</param>
		/// <returns>True if it finds any objects that match, False otherwise.</returns>
		public bool Remove(Credential item)
		{
			return _credentials.Remove(item);
		}

		/// <summary>
		/// Removes credentials by the provider name specified.
		/// </summary>
		/// <param name="Provider">The provider name of the Credentials to remove.</param>
		public bool Remove(String Provider)
		{
			bool result = false;
			// Walks backwards so RemoveAt does not shift unvisited items; every credential with
			// that provider goes, not just the first.
			for (int i = _credentials.Count - 1; i >= 0; i--)
			{
				if (String.Compare(_credentials[i].Provider, Provider, true, CultureInfo.InvariantCulture) == 0)
				{
					_credentials.RemoveAt(i);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Removes credentials by the broker instance specified.
		/// </summary>
		/// <param name="ServiceInstance">The service instance of the Credentials to remove.</param>
		public bool Remove(Guid ServiceInstance)
		{
			bool result = false;
			for (int i = _credentials.Count - 1; i >= 0; i--)
			{
				// Guids are compared as text ignoring case, which gives the same result as
				// comparing the Guid values.
				if (String.Compare(_credentials[i].ServiceInstance.ToString(), ServiceInstance.ToString(), true, CultureInfo.InvariantCulture) == 0)
				{
					_credentials.RemoveAt(i);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an enumerator for the collection.
		/// </summary>
		public System.Collections.Generic.IEnumerator<Credential> GetEnumerator()
		{
			return _credentials.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator for the collection.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)_credentials.ToArray().GetEnumerator();
		}

		/// <summary>
		/// Returns the index of the Credential collection.
		/// </summary>
		/// <param name="item">A Credential to find the index of.</param>
		/// <returns>The index of the item.</returns>
		public int IndexOf(Credential item)
		{
			return _credentials.IndexOf(item);
		}

		/// <summary>
		/// Inserts an item into the collection 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		public void Insert(int index, Credential item)
		{
			_credentials.Insert(index, item);
		}

		/// <summary>
		/// Removes the item at the specified index from the collection.
		/// </summary>
		/// <param name="index">The index to remove.</param>
		public void RemoveAt(int index)
		{
			_credentials.RemoveAt(index);
		}

		/// <summary>
		/// Returns the object at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to retrieve.</param>
		public Credential this[int index]
		{
			get
			{
				return _credentials[index];
			}
			set
			{
				_credentials[index] = value;
			}
		}

		/// <summary>
		/// Returns the object with the specified provider name.
		/// </summary>
		/// <param name="name">The friendly name of the item to retrieve.</param>
		public Credential this[string name]
		{
			get
			{
				// An unknown provider gives -1, so the indexer throws ArgumentOutOfRangeException
				// instead of returning null.
				int index = GetItemIndexByName(name);
				return _credentials[index];
			}
		}

		/// <summary>
		/// Returns the credential with the specified ServiceInstance
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public Credential this[Guid name]
		{
			get
			{
				// Same as the provider indexer: an unknown service instance throws rather than
				// returning null.
				int index = GetItemIndexByName(name);
				return _credentials[index];
			}
		}

		/// <summary>
		/// Gets the index of the object with the specified name, or -1 if the item is not found.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal int GetItemIndexByName(string name)
		{
			for (int i = 0; i < _credentials.Count; i++)
			{
				if (string.Compare(this[i].Provider, name, true, CultureInfo.InvariantCulture)==0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Gets the index of the object with the specified name, or -1 if the item is not found.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal int GetItemIndexByName(Guid name)
		{
			for (int i = 0; i < _credentials.Count; i++)
			{
				if (string.Compare(this[i].ServiceInstance.ToString(), name.ToString(), true, CultureInfo.InvariantCulture) == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Copies the Credential collection into an array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(Credential[] array, int arrayIndex)
		{
			// Always throws, so LINQ ToList or any ICollection copy of this set fails.
			throw new Exception(String.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented));
		}

		/// <summary>
		/// Defines whether the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { throw new Exception(String.Format(CultureInfo.CurrentCulture, BrokerResource.ErrorNotImplemented)); }
		}
	}
}
