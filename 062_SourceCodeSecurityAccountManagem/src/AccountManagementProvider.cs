/*
 * Creates an AccountManagement bound to the given domain, container and SSL choice.
 */
using System;

namespace SourceCode.Security.AccountManagement
{
    public class AccountManagementProvider : IAccountManagementProvider
    {
        public IAccountManagement GetAccountManagement(String domain, String container, bool useSSL)
        {
            return new AccountManagement(domain, container, useSSL);
        }
    }
}
