/*
 * Holds ReflectedStructure objects in an ArrayList, counts them by their custom flag and finds one
 * by Name. For example, with three structures of which one is custom, CountStructures(true)
 * returns 1 and CountStructures(false) returns 2; the indexer returns the first match or null.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Contains all all the structures available in the SAP system.
	/// </summary>
	[Serializable()]
	public class ReflectedStructures : ArrayList
	{
		#region Constructor
			public ReflectedStructures()
			{
			}
		#endregion

		public int CountStructures(bool CustomStructures)
		{
			int _count = 0;
			foreach (Object _Object in this)
			{
				if (((ReflectedStructure)_Object).IsCustomStructure == CustomStructures)
					_count++;
			}
			return _count;
		}

		public ReflectedStructure this[string _StructureName]
		{
			get
			{
				foreach (ReflectedStructure _Structure in this)
				{
					if (_Structure.Name == _StructureName)
						return _Structure;
				}
				return null;
			}
		}
	}
}
