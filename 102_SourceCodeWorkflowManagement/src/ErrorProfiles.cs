/*
 * Serializable collection of ErrorProfile objects with positional access and case-insensitive
 * lookup by Name. Only code in this assembly can construct it, add to it or remove from it.
 */
using System;
using System.Collections;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class ErrorProfiles : IEnumerable
	{
		/// <summary>
		/// The id of the default error profile, the first the server database holds.
		/// </summary>
		internal const int Default_Profile = 1;

		#region internal
		internal ErrorProfiles()
		{}
		/// <summary>
		/// The list is internal and can be replaced, so Add recreates it when it is null. In that
		/// state the name indexer throws NullReferenceException, and positional access or
		/// enumeration fails on the null list.
		/// </summary>
		internal System.Collections.Generic.List<ErrorProfile> _list = new System.Collections.Generic.List<ErrorProfile>();
        internal void Add(ErrorProfile errProfile)
		{
			if ( _list == null )
				_list = new System.Collections.Generic.List<ErrorProfile>();
			_list.Add(errProfile);	
		}
		internal void Remove(ErrorProfile errProfile)
		{
			_list.Remove(errProfile);	
		}
        #endregion

		public ErrorProfile this[int index] 
		{ 
			get
			{
				return _list[index];
			}
		}

		/// <summary>
		/// Returns the first profile whose Name matches under the invariant culture while ignoring
		/// case; no match throws KeyNotFoundException with an empty message.
		/// </summary>
		public ErrorProfile this[string name]
		{
			get
			{
				if(_list != null)
				{
					foreach(ErrorProfile errProfile in _list)
					{
						if(String.Compare(errProfile.Name,name,StringComparison.InvariantCultureIgnoreCase) == 0)
							return errProfile;
					}
					throw new System.Collections.Generic.KeyNotFoundException("");
				}
				throw new NullReferenceException("");
			}
		}
		public IEnumerator GetEnumerator() 
		{
			return _list.GetEnumerator();
		}
	}
}
