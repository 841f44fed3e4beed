using System;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
	public class JoinCollection : ContainerCollectionBase<JoinDetails,Join>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="joinDetails">The join being contained</param>
		public JoinCollection(JoinDetails joinDetails)
			: base(joinDetails)
		{
		}

		/// <summary>
		/// Gets the index by name, currently not supported
		/// </summary>
		/// <param name="name">the name</param>
		/// <returns>the index</returns>
		protected override int GetItemIndexByName(string name)
		{
			// Joins cannot be looked up by name; any name-based lookup on this collection throws.
			throw new Exception(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorMethodNotImplemented, this.GetType().Name));
		}
	}
}
