using System;
using System.Collections;
using System.Collections.Specialized;

using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// List of Destination objects
	/// </summary>
	public class Destinations: IEnumerable
	{
		#region Members

        /// <summary>
        /// Keys are stored exactly as the names were added, case and all.
        /// </summary>
        internal OrderedDictionary m_Items;

		#endregion Members

		#region Constructors, Destrutors

		/// <summary>
		/// Constructor
		/// </summary>
		public Destinations()
		{
			m_Items = new OrderedDictionary();
		}

		#endregion Constructors


		#region Methods

		/// <summary>
		/// Enumerator for this class
		/// </summary>
		/// <returns></returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return new FieldEnumerator(m_Items.GetEnumerator());
		}

		#endregion Methods


		#region Properties

		/// <summary>
		/// Returns the Destination object with the specified name
		/// </summary>
		public Destination this[String Index]
		{
			get
            {
                Destination d = GetItem(Index);
                if (d == null)
                    throw new Exception("Destination " + Index + " not found");

                return d;
			}
		}

		/// <summary>
		/// Returns the Destination object at the specified 0-based index
		/// </summary>
		public Destination this[int Index]
		{
			get
			{
				if (Index >= 0 && Index < m_Items.Count)
				{
					IEnumerator en = GetEnumerator();
					// The first MoveNext lands on element 0; each further one moves on by one, so
					// this is O(n).
					en.MoveNext();
					for(int i = 0; i < Index; ++i)
						en.MoveNext();
					return (Destination) en.Current;
				}
				else
					throw new Exception("Index out of range");
			}
		}

		/// <summary>
		/// Returns the number of Destination objects
		/// </summary>
		public int Count => m_Items.Count;

		#endregion Properties


		#region Internal Methods

		/// <summary>
		/// Loads this object from an archive object
		/// </summary>
		public void Load(ArchiveX ar)
		{
			int cnt = ar.GetInt32();
            for (int i = cnt; i > 0; --i)
            {
                Destination d = new Destination();
                d.Load(ar);
                // A second destination with the same name throws from OrderedDictionary.Add.
                m_Items.Add(d.m_Name, d);
            }
        }

		/// <summary>
		/// Saves to an archive object
		/// </summary>
		public void Save(ArchiveX ar)
		{
			// Writes the count, then each destination in insertion order; Load expects the same
			// order.
			ar.AddInt32(m_Items.Count);
            IEnumerator en = GetEnumerator();
            while (en.MoveNext())
                ((Destination) en.Current).Save(ar);
			ar.Update();
		}

		#endregion Internal Methods


		#region Public Methods

		/// <summary>
		/// Returns the destination object with the specified name
		/// </summary>
		public Destination GetItem(string Index)
		{
			// Looks up the name as given, then the upper-cased name. Returns null when nothing
			// matches, unlike the string indexer, which throws.
			return (Destination) (m_Items[Index] ?? m_Items[Index.ToUpper()]);
		}

		/// <summary>
		/// Append a Destination object
		/// </summary>
		/// <param name="data"></param>
		public void Add(Destination data)
		{
			m_Items.Add(data.m_Name, data);
		}

		/// <summary>
		/// Removes the Destination with the specified index
		/// </summary>
		/// <param name="Index">0-Based index</param>
		public void Remove(int Index)
		{
			if (Index >= 0 && Index < m_Items.Count)
				m_Items.RemoveAt(Index);
			else
				throw new Exception("Index out of range");
		}

		#endregion Public Methods
	}
}
