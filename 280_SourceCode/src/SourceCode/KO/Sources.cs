/*
 * Keeps the integer source IDs of an activity instance destination in an IntArrayList that Add
 * treats as a set.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.KO
{
	using SourceCode.Workflow.Runtime;

	internal class Sources
	{
		#region Fields

		internal IntArrayList m_Items = new IntArrayList();

		#endregion Fields
		
		#region Constructors

		public Sources()
		{
		}
		#endregion Constructors

		#region Methods

		public void Save( ArchiveX ar )
		{
			m_Items.Save( ar );
		}

		public void Load( ArchiveX ar )
		{
			m_Items.Load( ar );
		}

		public bool Contains( int src )
		{
			return m_Items.Contains( src );
		}

		/// <summary>
		/// Adding an ID that is already present does nothing, so calling Add(0) twice leaves one
		/// entry; Load restores the list directly and does not go through this check.
		/// </summary>
		public void Add( int src )
		{
			if ( m_Items.IndexOf( src ) == -1 )
				m_Items.Add( src );
		}

		public void Remove( int src )
		{
			m_Items.Remove( src );
		}

		public bool IsEmpty()
		{
			return m_Items.Count == 0;
		}
		#endregion Methods
	}
}
