/*
 * Declares a factory that returns an account manager for a domain, container and SSL setting.
 */
namespace SourceCode.Security.AccountManagement
{
	public interface IAccountManagementProvider
    {
        IAccountManagement GetAccountManagement(string domain, string container, bool useSSL);
    }
}
