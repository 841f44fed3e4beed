namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// One named value an item or reference carries besides its identity, such as the values of
	/// the definition's own properties.
	/// </summary>
	public sealed class ItemProperty
	{
		public ItemProperty(string name, string displayValue, string value)
		{
			Name = name;
			DisplayValue = displayValue;
			Value = value;
		}

		public string Name { get; private set; }

		public string DisplayValue { get; private set; }

		public string Value { get; private set; }
	}
}
