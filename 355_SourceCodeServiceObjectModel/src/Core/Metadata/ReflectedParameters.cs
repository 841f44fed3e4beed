/*
 * Holds ReflectedParameter objects in an ArrayList and finds one either by original Name through
 * the string indexer or by FriendlyName. Both scans return the first match in list order, or null
 * if none matches.
 */
using System;
using System.Collections;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Is a serializable container for ReflectedParameter
	/// </summary>
	[Serializable()]
	public class ReflectedParameters : ArrayList
	{
		public ReflectedParameter this[string Name]
		{
			get
			{
				foreach (ReflectedParameter _ReflectedParameter in this)
				{
					if (_ReflectedParameter.Name == Name)
						return _ReflectedParameter;
				}
				return null;
			}
		}

		public ReflectedParameter GetByFriendlyName(string FriendlyName)
		{
			foreach (ReflectedParameter _ReflectedParameter in this)
			{
				if (_ReflectedParameter.FriendlyName == FriendlyName)
					return _ReflectedParameter;
			}
			return null;
		}
	}
}
