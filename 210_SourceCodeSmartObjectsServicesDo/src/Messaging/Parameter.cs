/*
 * Named value whose ParameterType tells RestRequest whether it goes into the query string, a
 * header or the body.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public class Parameter
	{
		public Parameter()
		{
		}

		public Parameter(string name, ParameterType type, object value)
		{
			Name = name;
			Type = type;
			Value = value;
		}
		/// <summary>
		/// Gives an unescaped "name=value", the form BuildRequest joins into a body payload.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}={1}", Name, Value);
		}

		public string Name { get; set; }
		public ParameterType Type { get; set; }
		public object Value { get; set; }
	}
}
