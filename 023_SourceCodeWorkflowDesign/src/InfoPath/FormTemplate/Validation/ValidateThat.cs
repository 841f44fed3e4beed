namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation
{
	/// <summary>
	/// Enumeration of different types of validation tests.
	/// </summary>
	public enum ValidateThat
	{
		/// <summary>
		/// Tests that the value is not set to a null reference.
		/// </summary>
		IsNotNull,
		/// <summary>
		/// Tests that the value is a valid URI.
		/// </summary>
		IsUri,
		/// <summary>
		/// Tests that the value is a valid relative URI.
		/// </summary>
		IsRelativeUri,
		/// <summary>
		/// Tests that the value exists as one of a collection of items.
		/// </summary>
		ItemExists,
		/// <summary>
		/// Tests that the value does not exist as one of a collection of items.
		/// </summary>
		ItemNotExists,
		/// <summary>
		/// Tests that the specified item is not null and exists (checking can continue)
		/// </summary>
		CanRemove,
		/// <summary>
		/// Tests that the value is a valid index of a collelction.
		/// </summary>
		ValidIndex,
		/// <summary>
		/// Tests that the value exists as a name.
		/// </summary>
		NameExists,
		/// <summary>
		/// Tests that the value does not exist as a name.
		/// </summary>
		NameNotExists,
	}
}
