/*
 * Collection of Event objects that only code in this assembly can fill. It is read by position, by
 * case-insensitive Name or by enumeration.
 */
using System;
using System.Collections;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class Events : IEnumerable
	{

		#region internal
		internal Events()
		{}
		internal void Add(Event evnt)
		{
			// Recreates the list if it has been set to null before appending.
			if ( _list == null )
				_list = new System.Collections.Generic.List<Event>();
			_list.Add(evnt);	
		}
		internal void Remove(Event evnt)
		{
			_list.Remove(evnt);	
		}
		#endregion
		
		private System.Collections.Generic.List<Event> _list = new System.Collections.Generic.List<Event>();
		
		public Event this[int index] 
		{ 
			get
			{
				return _list[index];
			}
		}

		/// <summary>
		/// Returns the first Event whose Name matches under the invariant culture while ignoring
		/// case. No match throws KeyNotFoundException, and a null list throws
		/// NullReferenceException.
		/// </summary>
		public Event this[string name]
		{
			get
			{
				if(_list != null)
				{
					foreach(Event evnt in _list)
					{
						if(String.Compare(evnt.Name,name,StringComparison.InvariantCultureIgnoreCase) == 0)
							return evnt;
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
