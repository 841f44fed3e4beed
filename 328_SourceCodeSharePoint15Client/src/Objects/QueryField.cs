/*
 * Holds one query condition: a property name, the value to compare it with and an operator. The
 * two-argument constructor leaves the operator at its default value.
 */
namespace SourceCode.SharePoint15.Client.Objects
{
  public class QueryField
  {
    public string PropertyName { get; set; }

    public object PropertyValue { get; set; }

	public QueryFieldOperator QueryFieldOperator { get; set; }

    public QueryField()
    {
    }

    public QueryField(string propertyName, object propertyValue)
    {
      this.PropertyName = propertyName;
      this.PropertyValue = propertyValue;
    }
  }
}
