/*
 * Tests the user role manager API in two ways. First, a Role serialized by GetRoleData and read
 * back by GetRoleObject must keep its fields, items, extra data and SmartObject inputs. Second, a
 * criteria filter must turn into SQL fragments and parameters when GetRole sends it. The GetRole
 * tests set Connection to a Wire that captures the argument array of the call and returns a fixed
 * Role. The tests then compare that array position by position: the where clause, order by,
 * parameter declarations, parameter list and values.
 */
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
            // The lookup holds one input of each item kind, including a nested SmartObjectItem, so
            // reading it back must restore each input's concrete type.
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
            // RoleItems can be indexed both by position and by item name.
            Assert.Equal(new[] { "user data", "group data" }, new[] { read.RoleItems[0].ExtraData, read.RoleItems["K2:Sales"].ExtraData });
            var inputs = ((SmartObjectItem)read.RoleItems["Managers"]).Inputs;
            // Inputs come back in insertion order with their runtime types. For a ValueItem the
            // Name is the second constructor argument ("value") and the Value is the first
            // ("Sales").
            Assert.Equal(new[] { "user UserItem K2:ann", "group GroupItem K2:Sales", "role Role K2:Leads", "value ValueItem value", "nested SmartObjectItem Departments" },
                inputs.Select(i => i.Key + " " + i.Value.GetType().Name + " " + i.Value.Name));
            Assert.Equal(("Sales", "Read"), (((ValueItem)inputs["value"]).Value, ((SmartObjectItem)inputs["nested"]).MethodName));
        }

        [Fact]
        public void ExtraDataWithMarkupCharactersComesBackAsItWasSaved()
        {
            // The ampersand and angle brackets must be escaped in the saved data and restored on
            // reading, for the role and for each item.
            const string data = "a & b <c>";
            var role = new Role("K2:Approvers") { ExtraData = data };
            role.RoleItems.Add(new UserItem("K2:ann") { ExtraData = data });
            role.RoleItems.Add(new GroupItem("K2:Sales") { ExtraData = data });
            var api = new Management.UserRoleManager();

            Role read = api.GetRoleObject(api.GetRoleData(role));

            Assert.Equal(new[] { data, data, data }, new[] { read.ExtraData, read.RoleItems[0].ExtraData, read.RoleItems["K2:Sales"].ExtraData });
        }

        [Fact]
        public void AFilterOnANullValueIsWrittenAsNullAndSendsNoParameter()
        {
            var filter = new UserRoleCriteriaFilter();
            // Comparison.Is with a null value is written as "IS  NULL" and sends no parameter. The
            // second filter's parameter is still named @Type1, so the suffix counts filter
            // positions, not parameters.
            filter.REGULAR_FILTER(UserRoleFields.UserName, Comparison.Is, null);
            filter.REGULAR_FILTER(UserRoleFields.Type, Comparison.Equals, "2");

            object[] sent = null;
            var api = new Management.UserRoleManager { Connection = new Wire((type, method, args) => { sent = args; return new Role("K2:Approvers"); }) };
            api.GetRole("K2:Approvers", filter);

            // The parameter is declared as int, while the value is kept as the string "2".
            Assert.Equal(new object[] { "[#includeTable].[name] IS  NULL AND [#includeTable].[type] = @Type1", " @Type1 int ", " , @Type1 ", new Dictionary<string, object> { { "@Type1", "2" } } },
                new[] { sent[1], sent[3], sent[4], sent[5] });
        }

        [Fact]
        public void AnExpressionIsSplitAtItsOperatorOnly()
        {
            // The text is split at its operator only. "is" gives Is, and "> =" with a space still
            // gives GreaterOrEquals. The "like" inside the quoted value stays part of the value,
            // so the split happens at the first operator.
            var history = RegularFilter.ParseExpression("History is null", RegularFilter.FilterCondition.AND, null);
            var age = RegularFilter.ParseExpression("Age > = 18", RegularFilter.FilterCondition.AND, null);
            var name = RegularFilter.ParseExpression("Name like 'Name like%'", RegularFilter.FilterCondition.AND, null);

            Assert.Equal(new object[] { "History", Comparison.Is, "null", "Age", Comparison.GreaterOrEquals, "18", "Name", Comparison.Like, "'Name like%'" },
                new[] { history.ColumnName, history.Comparison, history.ParameterValue, age.ColumnName, age.Comparison, age.ParameterValue, name.ColumnName, name.Comparison, name.ParameterValue });
        }

        [Fact]
        public void ACriteriaFilterIsSentToTheServerAsWhereOrderAndParameters()
        {
            var filter = new UserRoleCriteriaFilter();
            // The display name "User Name" maps to the [name] column. Contains becomes LIKE with
            // the value wrapped as "%bob%". "Not Equals" becomes "<>", and "OR" joins the second
            // condition to the first.
            filter.BuildRegularQuery("User Name", "AND", "Contains", "bob");
            filter.BuildRegularQuery("Type", "OR", "Not Equals", "2");
            // Order by columns keep the order they were added, and the direction is written in
            // upper case whatever case it was given in.
            filter.BuildOrderByQuery("Type", "desc");
            filter.BuildOrderByQuery("UserName", "ASC");
            // A column name that is not in the field map throws at once, before anything is sent.
            Assert.Equal("Filter Criteria Column could not resolve", Assert.Throws<Exception>(() => filter.BuildRegularQuery("Status", "AND", "Equals", "1")).Message);

            object[] sent = null;
            var api = new Management.UserRoleManager { Connection = new Wire((type, method, args) => { sent = args; return new Role("K2:Approvers"); }) };
            Assert.Equal("K2:Approvers", api.GetRole("K2:Approvers", filter).Name);

            // The captured array holds the role name, where clause, order by, parameter
            // declarations, parameter list and values, followed by -1 and 20 exactly as the API
            // passes them.
            Assert.Equal(new object[]
            {
                "K2:Approvers", "[#includeTable].[name] LIKE @UserName0 OR [#includeTable].[type] <> @Type1",
                " ORDER BY [#includeTable].[type] DESC, [#includeTable].[name] ASC", " @UserName0 nvarchar(max), @Type1 int ", " , @UserName0, @Type1 ",
                new Dictionary<string, object> { { "@UserName0", "%bob%" }, { "@Type1", "2" } }, -1, 20,
            }, sent);
        }
    }
}
