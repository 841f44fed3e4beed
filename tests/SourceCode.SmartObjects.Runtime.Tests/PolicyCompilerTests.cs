/*
 * Checks the SQL that PolicyCompiler emits for row-level security, one batch of text at a time.
 * Each test builds policy objects with the helper below, asks the compiler for a script, and
 * searches the batches for table, function, policy and predicate text. The assertions also fix
 * batch order: the ACL table and security policy come first, then the predicate function, then the
 * statement that adds the filter to the policy. The predicate name is rebuilt with the same
 * formula the compiler is expected to use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation;
using Xunit;

namespace SourceCode.SmartObjects.Runtime.Tests
{
    /// <summary>
    /// The SQL a row-level security policy is made of, as the SmartBox data access store runs it.
    /// </summary>
    public class PolicyCompilerTests
    {
        /// <summary>
        /// Fixed GUIDs keep object names predictable, because every generated name embeds a GUID in
        /// "N" form (32 hex digits, no hyphens).
        /// </summary>
        private static readonly Guid OrderGuid = new Guid("11111111-2222-3333-4444-555555555555");
        private static readonly Guid CustomerGuid = new Guid("66666666-7777-8888-9999-000000000000");

        /// <summary>
        /// Every object built here has an int primary key ID and an int foreign key CustomerID, so
        /// a child can join its parent through t.[CustomerID].
        /// </summary>
        private static PolicyObject SmartBoxObject(string name, Guid guid) => new PolicyObject
        {
            Name = name,
            Schema = "SmartBoxData",
            SmartObjectGuid = guid,
            PrimaryKeyFields = new Dictionary<string, PolicyObjectFieldType> { { "ID", new PolicyObjectFieldType { SqlType = SqlDbType.Int } } },
            ForeignKeyFields = new Dictionary<string, PolicyObjectFieldType> { { "CustomerID", new PolicyObjectFieldType { SqlType = SqlDbType.Int } } }
        };

        /// <summary>
        /// The predicate name puts the secured object's GUID first and the current object's GUID
        /// second, so an object that secures itself repeats its own GUID.
        /// </summary>
        private static string Predicate(Guid secured, Guid current) => "[SecurityPredicate_" + secured.ToString("N") + "_" + current.ToString("N") + "]";

        [Fact]
        public void ANewPolicyCreatesItsPredicateBeforeAddingItToThePolicy()
        {
            var order = SmartBoxObject("Order", OrderGuid);
            // An object secured by itself gives the simplest policy: one ACL table and one
            // predicate, with no chain.
            var policy = new PolicyDefinition { PolicyGuid = Guid.NewGuid(), SecuredObject = order, SecuredByObject = order };

            var batches = new PolicyCompiler().GenerateCreatePolicy(policy);

            Assert.Contains("CREATE TABLE [Smartbox].[AclTable_" + OrderGuid.ToString("N") + "]", batches[0]);
            Assert.Contains("CREATE SECURITY POLICY [Smartbox].[SecurityPolicy_" + OrderGuid.ToString("N") + "]", batches[0]);
            Assert.Contains("CREATE FUNCTION [Smartbox]." + Predicate(OrderGuid, OrderGuid), batches[1]);
            // The primary key becomes the predicate function's parameter, and its SQL type is
            // written after two tabs.
            Assert.Contains("@ID\t\tINT", batches[1]);
            Assert.Contains("[GlobalAccessCheck]", batches[1]);
            // The predicate is applied to the table's key column, so each row is filtered by its
            // own ID.
            Assert.Contains("ADD FILTER PREDICATE [Smartbox]." + Predicate(OrderGuid, OrderGuid) + "([ID])", batches[2]);
            Assert.Contains("ON [SmartBoxData].[Order]", batches[2]);
        }

        [Fact]
        public void ASecuredByChainCreatesTheParentPredicateFirstAndTheChildCallsIt()
        {
            var order = SmartBoxObject("Order", OrderGuid);
            var customer = SmartBoxObject("Customer", CustomerGuid);
            customer.IsSecuredBy = true;
            // The chain lists the child first and the parent second, and the parent carries
            // IsSecuredBy.
            var policy = new PolicyDefinition { PolicyGuid = Guid.NewGuid(), SecuredObject = order, SecuredByObject = customer, SmartObjectsInChain = new List<PolicyObject> { order, customer } };

            var batches = new PolicyCompiler().GenerateSetSecuredBy(policy);

            // FindIndex returns -1 when no batch matches, so the check below also fails if either
            // function is never created.
            int parent = batches.ToList().FindIndex(b => b.Contains("CREATE FUNCTION [Smartbox]." + Predicate(OrderGuid, CustomerGuid)));
            int child = batches.ToList().FindIndex(b => b.Contains("CREATE FUNCTION [Smartbox]." + Predicate(OrderGuid, OrderGuid)));
            Assert.True(parent >= 0 && parent < child);
            // The parent predicate reads the parent's ACL table, aliased p.
            Assert.Contains("[Smartbox].[AclTable_" + CustomerGuid.ToString("N") + "] AS p", batches[parent]);
            // The child predicate calls the parent predicate with its own foreign key value, so a
            // row passes only when its customer passes.
            Assert.Contains("CROSS APPLY [Smartbox]." + Predicate(OrderGuid, CustomerGuid) + "( t.[CustomerID])", batches[child]);
            // The filter is added in the batch right after the child function, once both functions
            // exist.
            Assert.Contains("ADD FILTER PREDICATE [Smartbox]." + Predicate(OrderGuid, OrderGuid), batches[child + 1]);
        }

        [Fact]
        public void TakingUsersOffEveryItemDropsTheItemKeys()
        {
            var order = SmartBoxObject("Order", OrderGuid);
            var policy = new PolicyDefinition { PolicyGuid = Guid.NewGuid(), SecuredObject = order, SecuredByObject = order };
            var compiler = new PolicyCompiler();

            // Deleting users for one item narrows the delete to that item through its FK column.
            Assert.Contains("AND [FKID] = @ID", compiler.GenerateDeleteUsers_view1(policy));
            string allItems = compiler.GenerateACLTableDeleteUsersWithAllData(policy);
            Assert.Contains("DELETE [Smartbox].[AclTable_" + OrderGuid.ToString("N") + "]", allItems);
            // When every item is cleared, no FK column may appear, so the delete covers the whole
            // ACL table.
            Assert.DoesNotContain("[FK", allItems);
        }
    }
}
