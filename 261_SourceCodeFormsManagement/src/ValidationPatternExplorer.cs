/*
 * Holds a ValidationPatternCollection built with a back-reference to this explorer. Archive
 * loading and saving are handed to that collection after the archive is checked for null.
 */
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
	public class ValidationPatternExplorer
	{
		internal ValidationPatternExplorer(FormsManager manager)
		{
			this.Manager = manager;
			this.ValidationPatterns = new ValidationPatternCollection(this);
		}

		internal FormsManager Manager
		{
			get;
			private set;
		}

		public ValidationPatternCollection ValidationPatterns
		{
			get;
			private set;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.ValidationPatterns.Load(ax);
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.ValidationPatterns.Save(ax);
		}
	}
}
