/*
 * Maps short serialized element names to class names; any other name passes through unchanged for
 * a case-insensitive type lookup.
 */
namespace SourceCode.SmartObjects.Client.Filters
{
	public class FilterHelper
	{
		public static string ConvertClassTypeName(string className)
		{
			switch (className)
			{
				case "propertyexp":
					{
						return FilterResource.PropertyExpression;
					}
				case "valueexp":
					{
						return FilterResource.ValueExpression;
					}
				default:
					{
						return className;
					}
			}
		}
	}
}
