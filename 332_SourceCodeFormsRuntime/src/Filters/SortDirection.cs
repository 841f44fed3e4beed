namespace SourceCode.Forms.Runtime.Filters
{
	/// <remarks />
	public enum SortDirection
	{
		/// <remarks />
		Ascending,
		/// <remarks />
		Descending
	}
}
