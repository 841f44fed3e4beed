using System.Collections;

namespace SourceCode.Workflow.Management
{
	/// <summary>
	/// Walks a dictionary and yields only the values, never the keys or entries.
	/// </summary>
	public class FieldEnumerator : IEnumerator
	{
		private IDictionaryEnumerator _enumerator;
	
		/// <summary>
		/// Initializes a new instance of the FieldEnumerator class.
		/// </summary>
		public FieldEnumerator(IDictionaryEnumerator enumerator) 
		{
			_enumerator = enumerator;
		}

		/// <summary>
		/// Gets the current
		/// </summary>
		public virtual object Current 
		{
			get 
			{
				// Valid only after MoveNext has returned true, following the wrapped enumerator's
				// rules.
				return _enumerator.Value;
			}
		}

		/// <summary>
		/// Move to next
		/// </summary>
		public virtual bool MoveNext() 
		{
			return _enumerator.MoveNext();
		}

		/// <summary>
		/// Reset
		/// </summary>
		public virtual void Reset() 
		{
			_enumerator.Reset();
		}

	}


}
