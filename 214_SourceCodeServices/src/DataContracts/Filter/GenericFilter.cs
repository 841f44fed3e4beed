using System;

namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// Used to specify at design time whether a filter option is ascending or descending. 
	/// </summary>
	public enum CriteriaSortOrder : int
	{
		Ascending = 0,
		Descending
	}

	public enum CriteriaComparison : int
	{
		Equal = 0,
		NotEqual,
		Less,
		LessOrEqual,
		Greater,
		GreaterOrEqual,
		Like,
		NotLike
	}

	/// <summary>
	/// Provides an enumeration for specifying logical relationships between groups
	/// of operations in filtering used for searches.
	/// </summary>
	public enum CriteriaLogical : int
	{
		And = 0,
		Or,
		/// <summary>
		/// Takes 2 implicitly. Adding a member above it would shift only this value, since later
		/// members are set explicitly.
		/// </summary>
		AndBracket,
		OrBracket = 4,
		StartBracket = 8,
		EndBracket = 16
	}

	public enum ValueType : int
	{
		/// <summary>
		/// Numbering starts at 1, so default(ValueType) matches no member.
		/// </summary>
		Boolean = 1,
		Date = 2,
		Decimal = 3,
		Double = 4,
		Integer = 5,
		Long = 6,
		String = 7
	}
}
