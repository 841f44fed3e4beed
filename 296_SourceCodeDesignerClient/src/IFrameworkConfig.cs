/*
 * Runs a framework method from a packaged IFrameworkMethodInfo or from explicit routing strings,
 * culture and parameters.
 */
namespace SourceCode.Designer.Client
{
  public interface IFrameworkConfig
	{
		object ExecuteFrameworkMethod(IFrameworkMethodInfo frameworkMethodInfo);
		 
	  object ExecuteFrameworkMethod(string host, string id, string classId, string method, string uiCulture, params object[] parameters);
	}
}
