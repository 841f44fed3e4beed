using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Security.UserRoleManager.Management.UserRoleCriteria;
using Xunit;

namespace SourceCode.Security.UserRoleManager.Tests
{
    public class ManagementTests
    {
        [Fact]
        public void RoleDataKeepsItsUsersGroupsAndSmartObjectInputs()
        {
            var lookup = new SmartObjectItem { Name = "Managers", Guid = Guid.NewGuid(), Server = "srv", MethodName = "List", PropertyName = "Manager", IsList = true };
            lookup.Inputs["user"] = new UserItem("K2:ann");
            lookup.Inputs["group"] = new GroupItem("K2:Sales");
            lookup.Inputs["role"] = new Role("K2:Leads");
            lookup.Inputs["value"] = new ValueItem("Sales", "value");
            lookup.Inputs["nested"] = new SmartObjectItem { Name = "Departments", Guid = Guid.NewGuid(), MethodName = "Read" };
            var role = new Role("K2:Approvers") { Description = "Approves", IsDynamic = true, ExtraData = "data" };
            role.RoleItems.Add(new UserItem("K2:ann") { ExtraData = "user data" });
            role.RoleItems.Add(new GroupItem("K2:Sales") { ExtraData = "group data" });
            role.RoleItems.Add(lookup);
            var api = new Management.UserRoleManager();

            Role read = api.GetRoleObject(api.GetRoleData(role));

            Assert.Equal(("K2:Approvers", role.Guid, "Approves", true, "data"), (read.Name, read.Guid, read.Description, read.IsDynamic, read.ExtraData));
            Assert.Equal(new[] { "user data", "group data" }, new[] { read.RoleItems[0].ExtraData, read.RoleItems["K2:Sales"].ExtraData });
            var inputs = ((SmartObjectItem)read.RoleItems["Managers"]).Inputs;
            Assert.Equal(new[] { "user UserItem K2:ann", "group GroupItem K2:Sales", "role Role K2:Leads", "value ValueItem value", "nested SmartObjectItem Departments" },
                inputs.Select(i => i.Key + " " + i.Value.GetType().Name + " " + i.Value.Name));
            Assert.Equal(("Sales", "Read"), (((ValueItem)inputs["value"]).Value, ((SmartObjectItem)inputs["nested"]).MethodName));
        }

        [Fact]
        public void ACriteriaFilterIsSentToTheServerAsWhereOrderAndParameters()
        {
            var filter = new UserRoleCriteriaFilter();
            filter.BuildRegularQuery("User Name", "AND", "Contains", "bob");
            filter.BuildRegularQuery("Type", "OR", "Not Equals", "2");
            filter.BuildOrderByQuery("Type", "desc");
            filter.BuildOrderByQuery("UserName", "ASC");
            Assert.Equal("Filter Criteria Column could not resolve", Assert.Throws<Exception>(() => filter.BuildRegularQuery("Status", "AND", "Equals", "1")).Message);

            object[] sent = null;
            var api = new Management.UserRoleManager { Connection = new Wire((type, method, args) => { sent = args; return new Role("K2:Approvers"); }) };
            Assert.Equal("K2:Approvers", api.GetRole("K2:Approvers", filter).Name);

            Assert.Equal(new object[]
            {
                "K2:Approvers", "[#includeTable].[name] LIKE @UserName0 OR [#includeTable].[type] <> @Type1",
                " ORDER BY [#includeTable].[type] DESC, [#includeTable].[name] ASC", " @UserName0 nvarchar(max), @Type1 int ", " , @UserName0, @Type1 ",
                new Dictionary<string, object> { { "@UserName0", "%bob%" }, { "@Type1", "2" } }, -1, 20,
            }, sent);
        }
    }
}
