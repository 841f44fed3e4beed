/*
 * Supplies IConnection instances so callers do not construct connections themselves.
 */
namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IConnectionFactory
	{
		IConnection GetConnection();
	}
}
