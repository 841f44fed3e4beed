/*
 * Routing values and UI culture for one framework call, plus its parameters.
 */
namespace SourceCode.Designer.Client
{
	public interface IFrameworkMethodInfo
	{
    string UICulture { get; set; }
		string Host { get; set; }
		string Id { get; set; }
		string ClassId { get; set; }
		string Method { get; set; }

		object[] GetParameters();
	}
}
