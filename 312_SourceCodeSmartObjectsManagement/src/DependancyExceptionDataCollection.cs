#region Using directives


#endregion

namespace SourceCode.SmartObjects.Management
{
	#region DependancyExceptionDataCollection class

	///<summary>
	///	collection class that stores all DependancyExceptionData object of a specific type within a dependancy exception.
	///</summary>
	public class DependancyExceptionDataCollection : System.Collections.CollectionBase
	{
		#region Constructors

		internal DependancyExceptionDataCollection()
		{
		}

		#endregion Constructors

		/// <summary>
		/// Returns the zero-based position the item took; no null or duplicate check is made, so
		/// both are stored as given.
		/// </summary>
		internal int Add(DependancyExceptionData data)
		{
			return InnerList.Add(data);
		}
	}

	#endregion DependancyExceptionDataCollection class
}
