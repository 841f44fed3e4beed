using System;
using SourceCode.Categories.Runtime;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Authorization.Tests.Categories
{
    public class CategoryServerTests
    {
        private const string Server = "SourceCode.Categories.Runtime.CategoryServer";

        [Fact]
        public void TheHostServesTheCategoryServerAndAClientCallStopsAtTheSessionUser()
        {
            using (var host = new Host())
            {
                host.Serve<CategoryServer>();
                Assert.Equal(HostedTypeStatus.TypeHosted, host.Engine.GetHostedTypeStatus(Server));

                // A client's call gets a server of its own session, which looks up the session's
                // user; without the database the session was never authenticated and has none.
                var noUser = Assert.ThrowsAny<Exception>(() => host.Broker.SessionMarshal(Server, "GetCategorySystemId", new object[] { "Default" }, host.ClientSession()));
                Assert.Equal("RegisterSession", noUser.TargetSite.Name);
            }
        }

        [Fact]
        public void NamesAreCheckedBeforeTheStoreIsCalled()
        {
            using (var host = new Host())
            {
                var server = host.Serve<CategoryServer>();

                // The XML a client sends for a new category under the root.
                const string xml = "<categories><category name=\"Sales\\2024\"><metadata><display><displayname>Sales</displayname></display></metadata>"
                    + "<parentcategories><parentcategory id=\"1\" /></parentcategories></category></categories>";
                var illegal = Assert.Throws<ArgumentException>(() => server.CreateCategory(1, xml));
                Assert.StartsWith("Category name contains illegal characters.", illegal.Message);

                var noName = Assert.Throws<ArgumentNullException>(() => server.CreateCategorySystem(""));
                Assert.Equal("system.Name", noName.ParamName);
            }
        }
    }
}
