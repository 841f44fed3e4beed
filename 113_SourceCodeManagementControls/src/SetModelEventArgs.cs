using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
	/// <summary>
	/// Carries the results used to look up references. They are set once at construction.
	/// </summary>
	public class SetModelEventArgs
	{
		/// <summary>
		/// Represents the results that should be used to lookup references.
		/// </summary>
		/// <seealso cref="SourceCode.ComponentModel.ValidationResults" />
		public ValidationResults ReferenceResults
		{
			get;
			private set;
		}

		public SetModelEventArgs(ValidationResults results)
		{
			ReferenceResults = results;
		}
	}
}
