/*
 * Tests Security, which adds a user to the web with a role and then answers permission checks by
 * role type or by base permission. Rights go only to the user who was added.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void AddingAUserWithARoleGrantsThatRolesRightsOnlyToThatUser()
        {
            // The web application is registered before the site at its URL is opened.
            new SPWebApplication("security", new Uri("http://security.test/"));
            SPSite site = new SPSite("http://security.test/");
            K2SPContext context = new K2SPContext();
            context.Site = site;
            context.Web = site.RootWeb;

            // Security is disposable, so it is used inside a using block.
            using (Security security = new Security(context))
            {
                security.AddUser(@"corp\ann", SPRoleType.Reader);

                Assert.True(security.DoesUserHavePermissions(@"corp\ann", SPRoleType.Reader));
                // Reader rights do not include ManageLists, so the check by base permission is
                // false.
                Assert.False(security.DoesUserHavePermissions(@"corp\ann", SPBasePermissions.ManageLists));
                // Bob was never added, so he has no Reader rights.
                Assert.False(security.DoesUserHavePermissions(@"corp\bob", SPRoleType.Reader));
            }
        }
    }
}
