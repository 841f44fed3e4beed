/*
 * Serializable collection of ErrorLog records that only code in this assembly can create and fill.
 * It exposes a count, positional access and case-insensitive lookup by ErrorItemName. TotalPages
 * is stored as given and is not computed from the list.
 */
using System;
using System.Collections;

namespace SourceCode.Workflow.Management
{
	[Serializable()]
	public class ErrorLogs : IEnumerable
	{

		#region internal
		internal ErrorLogs()
		{}
		internal void Add(ErrorLog errorLog)
		{
			// Recreates the list if it has been set to null, so Add still succeeds in that state.
			if ( _list == null )
				_list = new System.Collections.Generic.List<ErrorLog>();
			_list.Add(errorLog);	
		}
		internal void Remove(ErrorLog errorLog)
		{
			_list.Remove(errorLog);	
		}
		#endregion

		#region private
		private int _totalPages;
		private System.Collections.Generic.List<ErrorLog> _list = new System.Collections.Generic.List<ErrorLog>();	
		#endregion
	
		#region properties
		public int Count
		{
			get
			{
				// A null list reports 0 rather than throwing.
				if(_list != null)
					return _list.Count;
				return 0;
			}
		}
        
		public ErrorLog this[int index] 
		{ 
			get
			{
				return _list[index];
			}
		}

		public int TotalPages
		{
			get { return _totalPages; }
			set { _totalPages = value; }
		}
		#endregion
		public IEnumerator GetEnumerator() 
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Linear search comparing ErrorItemName under the invariant culture while ignoring case,
		/// so "Step1" matches "STEP1". Among duplicates the first match wins, and no match throws
		/// KeyNotFoundException.
		/// </summary>
		public ErrorLog this[string name]
		{
			get
			{
				if(_list != null)
				{
					foreach(ErrorLog errLog in _list)
					{
						if(String.Compare(errLog.ErrorItemName,name,StringComparison.InvariantCultureIgnoreCase) == 0)
							return errLog;
					}
					throw new System.Collections.Generic.KeyNotFoundException("");
				}
				throw new NullReferenceException("");
			}
		}
	}
}
