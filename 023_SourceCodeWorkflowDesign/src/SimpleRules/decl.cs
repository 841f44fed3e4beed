namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary>
	/// Available comparison operators
	/// </summary>
	public enum ComparisonOperator
	{
		/// <summary>
		/// Equal to
		/// </summary>
		Equal,
		/// <summary>
		/// Not equal to
		/// </summary>
		NotEqual,
		/// <summary>
		/// Less than
		/// </summary>
		LessThan,
		/// <summary>
		/// Less than or equal to 
		/// </summary>
		LessThanOrEqual,
		/// <summary>
		/// Greater than
		/// </summary>
		GreaterThan,
		/// <summary>
		/// Greater than or equal to
		/// </summary>
		GreaterThanOrEqual,
		/// <summary>
		/// Starts with
		/// </summary>
		StartsWith,
		/// <summary>
		/// Ends with
		/// </summary>
		EndsWith,
		/// <summary>
		/// Contains
		/// </summary>
		Contains
	}
	
	/// <summary>
	/// Available list operators
	/// </summary>
	public enum ListOperator
	{
		/// <summary>
		/// Every list item must meet the condition.
		/// </summary>
		All,
		/// <summary>
		/// At least the given number of items must meet the condition.
		/// </summary>
		AtLeast,
		/// <summary>
		/// At most the given number of items may meet the condition.
		/// </summary>
		AtMost,
		/// <summary>
		/// No list item may meet the condition.
		/// </summary>
		None,
		Any,
		Count,
		First,
		Set
	}
	
	/// <summary>
	/// Available logical operators
	/// </summary>
	public enum LogicalOperator
	{
		/// <summary>
		/// Any
		/// </summary>
		Or,
		/// <summary>
		/// Must match only one
		/// </summary>
		Xor,
		/// <summary>
		/// All
		/// </summary>
		And,
		/// <summary>
		/// Not
		/// </summary>
		Not,
		Equal
	}
	
	/// <summary>
	/// Available mathimatical operations for Simple Rules expressions
	/// </summary>
	public enum MathimaticalOperation
	{
		/// <summary>
		/// Sum
		/// </summary>
		Sum,
		/// <summary>
		/// Minimum
		/// </summary>
		Minimum,
		/// <summary>
		/// Maximum
		/// </summary>
		Maximum,
		/// <summary>
		/// Average
		/// </summary>
		Average,
		/// <summary>
		/// Count
		/// </summary>
		Count
	}
}
