using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Represents the versioning information of a <see cref="IItem"/>.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ItemVersions : IEnumerable<Version>
	{
		internal virtual String DebuggerDisplay
		{
			// The default version is not required to appear in the list.
			get { return String.Format("{0} versions default {1}", _list.Count, DefaultVersion); }
		}


		/// <summary>
		/// Gets the default version of the item.
		/// </summary>
		public Version DefaultVersion { get; private set; }

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		private List<Version> _list;


		/// <summary>
		/// Initializes a new instance of the <see cref="ItemVersions"/> class.
		/// </summary>
		/// <param name="versions">The initial list of versions.</param>
		/// <param name="defaultVersion">The default version.</param>
		public ItemVersions(IEnumerable<Version> versions, Version defaultVersion)
		{
			DefaultVersion = defaultVersion;
			// The list is copied when constructed, so later changes to the source sequence do not
			// show up here; a null sequence throws.
			_list = versions.ToList();
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ItemVersions"/> class.
		/// </summary>
		/// <param name="info">The serialization information.</param>
		/// <param name="context">The streaming context.</param>
		protected ItemVersions(SerializationInfo info, StreamingContext context)
		{
			DefaultVersion = (Version)info.GetValue("DefaultVersion", typeof(Version));
			// The key names must match GetObjectData exactly, otherwise deserialization throws.
			_list = (List<Version>)info.GetValue("Versions", typeof(List<Version>));
		}
		

		/// <summary>
		/// Adds a version of the item.
		/// </summary>
		/// <param name="itemVersion">The version to add.</param>
		public void Add(Version itemVersion)
		{
			// Duplicates are accepted, and the default version is left unchanged.
			_list.Add(itemVersion);
		}

		/// <summary>
		/// Gets an enumerator that can iterate the versions of the item.
		/// </summary>
		/// <returns>An enumerator that can iterate the versions of the item.</returns>
		public IEnumerator<Version> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("DefaultVersion", DefaultVersion);
			// The live list is stored without copying.
			info.AddValue("Versions", _list);
		}
	}
}
