/*
 * Tests the event bus mapping, which turns a raised event's context into a policy's input values.
 * Each input is a policy field paired with a source field made of runtime data parts; the runtime
 * data comes from data providers and RuntimeDataBuilder. Resolver is initialised statically with
 * the Users data service before every resolution, so each test sets it up again and does not
 * depend on another test's setup. Other tests cover how destination XML turns into mail addresses,
 * how the out-of-office criteria are checked and matched, and how mapping data is serialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Mapping;
using SourceCode.EventBus.Mapping.OutOfOffice;
using SourceCode.Framework.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Management;
using Xunit;
using WCField = SourceCode.Workflow.Client.WCField;

namespace SourceCode.EventBus.Server.Tests
{
    /// <summary>
    /// A raised event's context resolved into a policy's inputs by the mapping, with the resolvers
    /// of the configuration and the users the data service finds (the host server's workflow
    /// management and user role manager, which a test can't reach, stand behind it).
    /// </summary>
    public class MappingRulesTests
    {
        /// <summary>
        /// Context object with a single Quantity property, 3. A lookup of any other property name
        /// finds nothing.
        /// </summary>
        private class Order
        {
            public int Quantity { get { return 3; } }
        }

        /// <summary>
        /// Gets an Email property only when an address is given. OutOfOffice is always false.
        /// </summary>
        private class User : IUser
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
            public IDictionary<string, object> Properties { get; set; }

            public User(string id, string email)
            {
                UserID = id;
                Properties = new Dictionary<string, object>();
                if (email != null)
                    Properties["Email"] = email;
                Properties["OutOfOffice"] = false;
            }
        }

        private class Users : Mapping.IDataService, IDisposable
        {
            public IEnumerable<IUser> GetGroupMembers(string fqn) { return new[] { new User("K2:ann", "ann@x.org"), new User("K2:bob", null) }; }
            public IEnumerable<IUser> GetRoleMembers(string fqn) { return new[] { new User("K2:cy", "cy@x.org") }; }
            public IUser GetUser(string fqn) { return new User(fqn, fqn.Substring(3) + "@x.org"); }
            public IEnumerable<IUser> GetForwardingUsers(string fqn, string processFullName, string activityName) { return new IUser[0]; }
            public void QueueOutOfOfficeNotification(string recipient, string sharedUser, IPolicyMappingsResolver resolver) { }
            public IDisposable OpenConnection() { return this; }
            public void Dispose() { }
        }

        /// <summary>
        /// Runtime data strings for a fixed value, for the whole context and for a named property
        /// of the context.
        /// </summary>
        private static string Value(string value) { return new ValueTypeDataProvider { Value = value }.GetGetRuntimeData(); }
        private static string Context() { return new StringDataProvider().GetGetRuntimeData(); }
        private static string Property(string name) { return new PropertyValueDataProvider(name).GetGetRuntimeData(); }

        /// <summary>
        /// Builds one source field part per runtime data string, in the order given, each with the
        /// input's name as its display name. The format string decides how the parts are joined.
        /// </summary>
        private static InputMapping Input(string name, string type, string format, params string[] runtimeData)
        {
            var field = new SourceField { DesignFormating = format };
            foreach (string data in runtimeData)
                field.SourceFieldParts.Add(new SourceFieldPart { RuntimeData = data, DisplayName = name });
            return new InputMapping(new PolicyField(name, type, false, false, true), field);
        }

        /// <summary>
        /// Resolves the given inputs against the context and returns the resolved entry of the
        /// first input only. The context is passed by reference, as ResolveEventPolicy requires.
        /// </summary>
        private static ResolvedInput Resolve(object context, params InputMapping[] inputs)
        {
            Resolver.Init(new Users(), false);
            var mapper = new Mapper();
            mapper.Inputs.AddRange(inputs);
            ResolvedPolicyMapping resolved = Resolver.ResolveEventPolicy(ref context, mapper, null);
            return resolved.ResolvedInputs.Item(inputs[0].PolicyField.Name);
        }

        [Fact]
        public void APolicysInputsAreResolvedFromTheRaisedEventsContext()
        {
            object context = "Order 5";
            var mapper = new Mapper();
            // Format placeholders are numbered by part order, so {0} is "urgent" and {1} is the
            // context, giving "Order 5 shipped (urgent)". With an empty format the body's parts
            // are simply joined: "Dear " + "customer".
            mapper.Inputs.Add(Input("subject", "System.String", "{1} shipped ({0})", Value("urgent"), Context()));
            mapper.Inputs.Add(Input("body", "System.String", "", Value("Dear "), Value("customer")));
            Resolver.Init(new Users(), false);

            ResolvedPolicyMapping resolved = Resolver.ResolveEventPolicy(ref context, mapper, null);

            Assert.Equal("Order 5 shipped (urgent)", resolved.ResolvedInputs.Item("subject").Value);
            Assert.Equal("Dear customer", resolved.ResolvedInputs.Item("body").Value);
        }

        [Fact]
        public void AnInputThatIsNotTextKeepsTheTypeOfTheLastValueAndAnUnresolvablePartFails()
        {
            // The missing property does not stop resolution. The Int32 input takes the last part's
            // value, 3, as an int; a value of another numeric type would not equal the boxed 3.
            Assert.Equal(3, Resolve(new Order(), Input("quantity", "System.Int32", "", Property("Missing"), Property("Quantity"))).Value);

            // The error message starts with the name of the input that could not be resolved.
            var error = Assert.Throws<Exception>(() => Resolve(new Order(), Input("quantity", "System.Int32", "", new RuntimeDataBuilder("00000000-0000-0000-0000-000000000001", "x").ToString())));
            Assert.StartsWith("Unable to resolve 'quantity'", error.Message);
        }

        [Fact]
        public void AnAttachmentThatCannotBeResolvedIsLeftEmpty()
        {
            // The same unresolvable part in an input named attachments resolves to an empty string
            // instead of throwing.
            Assert.Equal("", Resolve("Order 5", Input("attachments", "System.String", "", new RuntimeDataBuilder("00000000-0000-0000-0000-000000000001", "x").ToString())).Value);
        }

        [Fact]
        public void DestinationsBecomeTheMailAddressesOfTheirUsersGroupsAndRoles()
        {
            Resolver.Init(new Users(), false);
            string destinations = "<destinations><user name=\"K2:dan\" /><group name=\"K2:Sales\" /><queue name=\"K2:Support\" /><role name=\"K2:x\" /></destinations>";

            // Addresses follow the order of the elements: the user's own, then the group's members
            // with an Email property (bob has none), then the role's member. The queue element
            // adds nothing.
            Assert.Equal("dan@x.org;ann@x.org;cy@x.org", Resolver.ResolveUsersAndRoles(destinations));
        }

        [Fact]
        public void OutOfOfficeSharesForwardOnlyForCriteriaOnTheProcessAndActivity()
        {
            var service = new Mapping.DataService();
            var criteria = new WorklistCriteria();
            criteria.AddFilterField(WCLogical.And, WCField.ProcessFullName, WCCompare.Equal, "Sales\\Order");
            // A process name filter alone is not enough. The criteria only count once an activity
            // name filter is added.
            Assert.False(service.HasValidCriteria(criteria));

            criteria.AddFilterField(WCLogical.And, WCField.ActivityName, WCCompare.Equal, "Approve");
            Assert.True(service.HasValidCriteria(criteria));
            // Both comparisons ignore case, and a different activity name does not match.
            Assert.True(service.IsMatch(criteria, "sales\\order", "APPROVE"));
            Assert.False(service.IsMatch(criteria, "Sales\\Order", "Ship"));
        }

        /// <summary>
        /// Stored mapping data is read back with its inputs and returns; data that names a type no
        /// mapping is made of is refused before that type is built.
        /// </summary>
        [Fact]
        public void StoredMappingDataIsReadBackAndAnotherTypeIsRefused()
        {
            var mapper = new Mapper();
            mapper.Inputs.Add(Input("subject", "System.String", "{0}", Value("urgent")));
            mapper.Returns.Add(new Mapping.Common.Return("approved", new Mapping.Common.Field(new Mapping.Common.FieldPart("yes"))));

            // Serialize returns bytes. The round trip passes them to DeSerialize as Base64 text,
            // and the inputs' runtime data and the returns' field parts come back unchanged.
            Mapper read = Mapping.Serialization.DeSerialize(Convert.ToBase64String(Mapping.Serialization.Serialize(mapper)));

            Assert.Equal(Value("urgent"), read.Inputs[0].SourceFields[0].SourceFieldParts[0].RuntimeData);
            Assert.Equal("yes", read.Returns[0].Fields[0].FieldParts[0].RuntimeData);

            var other = new System.IO.MemoryStream();
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(other, new System.Collections.Hashtable());
            // A BinaryFormatter stream of a Hashtable, passed as raw bytes, must end in a
            // SerializationException.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Mapping.Serialization.DeSerialize(other.ToArray()));
        }
    }
}
