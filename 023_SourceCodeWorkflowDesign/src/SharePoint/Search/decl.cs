namespace SourceCode.Workflow.Design.SharePoint.Search
{
	/// <summary>
	/// Available date operators
	/// </summary>
	public enum DateTypeOperators
	{
		/// <summary>
		/// Represents the Equals operator.
		/// </summary>
		Equals,
		/// <summary>
		/// Represents the Not Equals operator.
		/// </summary>
		NotEquals,
		/// <summary>
		/// Represents the Greater Then operator.
		/// </summary>
		GreaterThen,
		/// <summary>
		/// Represents the Less Then operator.
		/// </summary>
		LessThen,
		/// <summary>
		/// Represents the Greater Then Or Equal operator.
		/// </summary>
		GreaterThenOrEqual,
		/// <summary>
		/// Represents the Less Then Or Equal operator.
		/// </summary>
		LessThenOrEqual
	}
	
	/// <summary>
	/// Available text operators
	/// </summary>
	public enum Operators
	{
		/// <summary>
		/// Represents the Equals operator.
		/// </summary>
		Equals,
		/// <summary>
		/// Represents the Not Equals operator.
		/// </summary>
		NotEquals,
		/// <summary>
		/// Represents the Greater Then operator.
		/// </summary>
		GreaterThen,
		/// <summary>
		/// Represents the Less Then operator.
		/// </summary>
		LessThen,
		/// <summary>
		/// Represents the Greater Then Or Equal operator.
		/// </summary>
		GreaterThenOrEqual,
		/// <summary>
		/// Represents the Less Then Or Equal operator.
		/// </summary>
		LessThenOrEqual,
		/// <summary>
		/// Represents a Contains Operator.
		/// </summary>
		Contains,
		/// <summary>
		/// Represents a Begin with operator.
		/// </summary>
		BeginsWith
	}
	
	/// <summary>
	/// Available search scopes
	/// </summary>
	public enum SearchScope
	{
		/// <summary>
		/// Represents the Current Site scope.
		/// </summary>
		CurrentSite,
		/// <summary>
		/// Represents the Current Site and its SubSites scope.
		/// </summary>
		CurrentSiteAndSub,
		/// <summary>
		/// Represents the Site Collection scope.
		/// </summary>
		SiteCollection
	}
}
