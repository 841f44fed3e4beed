/*
 * Subclass of K2SPUsersGroups that adds nothing and only calls the base parameterless constructor.
 */
using SourceCode.SharePoint.Client;
using System.Web.Services.Protocols;
using SourceCode.Workflow.Common;


namespace SourceCode.Security.Providers.SharePoint.Shared
{
    public class MockK2SPUsersGroups : SourceCode.SharePoint.WebServices.K2SPUsersGroups
    {
        public MockK2SPUsersGroups() : base()
        {
        }
    }

}
