/*
 * Tests the runtime-data resolving pipeline. A provider or RuntimeDataBuilder produces a
 * runtime-data string naming a resolver id, its data and value info. A ResolverManager finds the
 * resolver for that id and returns the value it resolves. Three test resolvers share one
 * dictionary context through the manager: FieldResolver reads entries and buffers writes,
 * SumResolver adds up its resolved properties and inputs, and JoinResolver resolves nested runtime
 * data back through the manager. Writes reach the dictionary only on Commit. The tests cover
 * resolver lookup and reuse, type conversion, nested calls, deferred values and the errors raised
 * for bad or denied requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Framework.Data;
using Xunit;

namespace SourceCode.Framework.Tests
{
    public class RuntimeDataTests
    {
        /// <summary>
        /// These ids are registered in NewManager and returned by the providers; runtime data
        /// reaches a resolver only through its id. A later test shows a lower-case id resolves too.
        /// </summary>
        private const string FieldId = "6E1F7B4A-0000-4000-8000-000000000001";
        private const string SumId = "6E1F7B4A-0000-4000-8000-000000000002";
        private const string JoinId = "6E1F7B4A-0000-4000-8000-000000000003";

        /// <summary>Reads and writes entries of a dictionary context; writes wait for the commit.</summary>
        private class FieldResolver : RuntimeDataResolverBase
        {
            /// <summary>
            /// Writes are queued in arrival order and applied only in OnCommit, so reads before a
            /// commit still see the old values. When one key is written twice, the later write
            /// wins.
            /// </summary>
            private readonly List<KeyValuePair<string, object>> _pending = new List<KeyValuePair<string, object>>();

            public override string Id { get { return FieldId; } }

            /// <summary>
            /// The context is the dictionary the manager was created with; any other context type
            /// makes this cast throw.
            /// </summary>
            private Dictionary<string, object> Fields { get { return (Dictionary<string, object>)ResolverManager.Context; } }

            /// <summary>
            /// Looks up the entry named by the data; a missing key throws from the dictionary
            /// indexer. For a list, the stored text is split on the first character of the
            /// "Separator" property, and each piece is converted to the array's element type: "4;5"
            /// with ";" and int[] gives { 4, 5 }. Otherwise a value already of ValueType is
            /// returned unchanged, and any other value goes through Convert.ChangeType, so "8" read
            /// as int gives 8.
            /// </summary>
            public override object OnGetValue(string data)
            {
                object value = Fields[data];
                if (IsList)
                {
                    string[] items = value.ToString().Split(RuntimeValueInfo.Properties["Separator"][0]);
                    Array list = Array.CreateInstance(ValueType.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                        list.SetValue(Convert.ChangeType(items[i], ValueType.GetElementType()), i);
                    return list;
                }
                return ValueType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, ValueType);
            }

            public override void OnSetValue(string data, object value) { _pending.Add(new KeyValuePair<string, object>(data, value)); }

            public override void OnCommit()
            {
                foreach (KeyValuePair<string, object> write in _pending)
                    Fields[write.Key] = write.Value;
                _pending.Clear();
            }
        }

        private class FieldProvider : RuntimeDataProviderBase
        {
            private readonly string _name;
            public FieldProvider(string name) { _name = name; }
            public override string ResolverId { get { return FieldId; } }
            /// <summary>
            /// Both the get and set runtime data carry only the entry name, which FieldResolver
            /// then uses as the dictionary key.
            /// </summary>
            public override string OnGetGetRuntimeData() { return _name; }
            public override string OnGetSetRuntimeData() { return _name; }
        }

        /// <summary>Adds its resolved simple properties and inputs, and returns the sum as "Total".</summary>
        private class SumResolver : RuntimeDataResolverBase, IResolvedSimpleProperties, IResolvedComplexProperties
        {
            private readonly Dictionary<string, IResolvedValue> _properties = new Dictionary<string, IResolvedValue>();
            private readonly Dictionary<string, IResolvedValue> _locals = new Dictionary<string, IResolvedValue>();
            private readonly Dictionary<string, IResolvedValue> _inputs = new Dictionary<string, IResolvedValue>();
            private readonly Dictionary<string, IResolvedValue> _returns = new Dictionary<string, IResolvedValue>();

            public override string Id { get { return SumId; } }
            public Dictionary<string, IResolvedValue> Properties { get { return _properties; } }
            public Dictionary<string, IResolvedValue> Locals { get { return _locals; } }
            public Dictionary<string, IResolvedValue> Inputs { get { return _inputs; } }
            public Dictionary<string, IResolvedValue> Returns { get { return _returns; } }

            /// <summary>
            /// Null values are skipped and the rest are converted with Convert.ToInt32 and summed:
            /// A = 2 and B = 3 give 5, and the unset property adds nothing. When a "Total" return
            /// is declared, its slot is replaced with the sum under its declared value type. The
            /// test sees that value in the context only after Commit.
            /// </summary>
            public override object OnGetValue(string data)
            {
                int sum = Properties.Values.Concat(Inputs.Values).Where(v => v.Value != null).Sum(v => Convert.ToInt32(v.Value));
                if (Returns.ContainsKey("Total"))
                    Returns["Total"] = new ResolvedValue(sum, Returns["Total"].ValueType, false, ListType.None);
                return sum;
            }
        }

        private class SumProvider : IRuntimeDataProvider2, ISimplePropertiesProvider, IComplexPropertiesProvider
        {
            private readonly Dictionary<string, IRuntimeDataProvider> _properties = new Dictionary<string, IRuntimeDataProvider>();
            private readonly Dictionary<string, IRuntimeDataProvider> _locals = new Dictionary<string, IRuntimeDataProvider>();
            private readonly Dictionary<string, IRuntimeDataProvider> _inputs = new Dictionary<string, IRuntimeDataProvider>();
            private readonly Dictionary<string, IRuntimeDataProvider> _returns = new Dictionary<string, IRuntimeDataProvider>();

            public string ResolverId { get { return SumId; } }
            /// <summary>
            /// The runtime-data string comes from handing this provider to
            /// RuntimeDataBuilder.GetRuntimeData, not from a base class.
            /// </summary>
            public string GetRuntimeData() { return RuntimeDataBuilder.GetRuntimeData(this); }
            public Dictionary<string, IRuntimeDataProvider> Properties { get { return _properties; } }
            public Dictionary<string, IRuntimeDataProvider> Locals { get { return _locals; } }
            public Dictionary<string, IRuntimeDataProvider> Inputs { get { return _inputs; } }
            public Dictionary<string, IRuntimeDataProvider> Returns { get { return _returns; } }
        }

        /// <summary>Joins the values of the runtime data held in its data's "p" elements, the way a field of parts does.</summary>
        private class JoinResolver : RuntimeDataResolverBase
        {
            public override string Id { get { return JoinId; } }

            public override object OnGetValue(string data)
            {
                // Each "p" element's text is itself runtime data, resolved through the same
                // manager, so a part may be another join. As a list, the values come back as an
                // array; otherwise they are concatenated, so parts "a" and "b" give "ab".
                List<object> values = XElement.Parse(data).Elements("p").Select(p => ResolverManager.GetValue(p.Value)).ToList();
                return IsList ? (object)values.ToArray() : string.Concat(values);
            }
        }

        /// <summary>
        /// The value info marks a single value that can be read. Writing is allowed unless canWrite
        /// is false, which the error test relies on.
        /// </summary>
        private static string Field(string name, Type type, bool canWrite = true)
        {
            return new RuntimeDataBuilder(FieldId, name, new RuntimeDataValueInfo(type, false, canWrite, true)).ToString();
        }

        private static string Join(bool isList, params string[] parts)
        {
            // The parts are wrapped in "p" elements under "cd" with formatting off, so
            // JoinResolver reads each part's runtime data back exactly as it was built.
            string data = new XElement("cd", parts.Select(p => new XElement("p", p))).ToString(SaveOptions.DisableFormatting);
            return new RuntimeDataBuilder(JoinId, data, new RuntimeDataValueInfo(typeof(string), isList, true, true)).ToString();
        }

        /// <summary>
        /// Each manager gets new resolver instances, so FieldResolver's queued writes belong to
        /// that manager alone.
        /// </summary>
        private static ResolverManager NewManager(Dictionary<string, object> context)
        {
            return new ResolverManager(context)
            {
                Resolvers = { { FieldId, new FieldResolver() }, { SumId, new SumResolver() }, { JoinId, new JoinResolver() } }
            };
        }

        [Fact]
        public void ProviderDataResolvesThroughTheResolverTheLookupGivesAndTheRegistryRemembers()
        {
            string runtimeData = new FieldProvider("Folio").GetGetRuntimeData();
            int lookups = 0;
            // The handler counts its calls. Across two managers and two spellings of the id it
            // must run once, so the resolver it supplies is remembered beyond one manager.
            EventHandler<RequestResolverEventArgs> lookup = ResolverRegistry.DefaultLookup((sender, e) =>
            {
                lookups++;
                if (e.ResolverId == FieldId)
                    e.Resolver = new FieldResolver();
            });

            for (int run = 0; run < 2; run++)
            {
                using (ResolverManager manager = new ResolverManager(new Dictionary<string, object> { { "Folio", "Order 7" } }))
                {
                    manager.RequestResolver += lookup;
                    Assert.Equal("Order 7", manager.GetValue(runtimeData));
                    // A lower-case spelling of the id reaches the same resolver, so id matching
                    // ignores case.
                    Assert.Equal("Order 7", manager.GetValue(new RuntimeDataBuilder(FieldId.ToLowerInvariant(), "Folio").ToString()));
                }
            }

            Assert.Equal(1, lookups);
        }

        [Fact]
        public void BuilderValueInfoReachesTheResolver()
        {
            // The info describes a read-only int[] list. The "Separator" property added to it
            // reaches FieldResolver through RuntimeValueInfo.Properties, where ";" splits "4;5".
            RuntimeDataValueInfo info = new RuntimeDataValueInfo(typeof(int[]), true, false, true, ListType.Collection);
            info.Properties.Add("Separator", ";");
            string runtimeData = new RuntimeDataBuilder(FieldId, "Numbers", info).ToString();

            using (ResolverManager manager = NewManager(new Dictionary<string, object> { { "Numbers", "4;5" } }))
                Assert.Equal(new[] { 4, 5 }, manager.GetValue(runtimeData));
        }

        [Fact]
        public void PropertiesAndInputsAreResolvedFirstAndReturnsWrittenOnCommit()
        {
            SumProvider provider = new SumProvider();
            provider.Properties["A"] = new FieldProvider("A");
            // A null provider entry must not break resolving; its resolved value is null and
            // SumResolver skips it.
            provider.Properties["Unset"] = null;
            provider.Inputs["B"] = new FieldProvider("B");
            provider.Returns["Total"] = new FieldProvider("Total");
            Dictionary<string, object> fields = new Dictionary<string, object> { { "A", 2 }, { "B", 3 } };

            using (ResolverManager manager = NewManager(fields))
            {
                Assert.Equal(5, manager.GetValue(provider.GetRuntimeData()));
                // Before Commit the Total write is only queued, so the dictionary has no Total key
                // yet.
                Assert.False(fields.ContainsKey("Total"));
                manager.Commit();
            }

            Assert.Equal(5, fields["Total"]);
        }

        [Fact]
        public void NestedResolvingThroughTheSameResolverKeepsTheOuterSettings()
        {
            string inner = Join(false, Field("A", typeof(string)), Field("B", typeof(string)));
            // The outer join is a list whose first part is a non-list join resolved while the
            // outer call is running. The inner part must still concatenate to "ab", giving { "ab",
            // "c" }.
            string outer = Join(true, inner, Field("C", typeof(string)));

            using (ResolverManager manager = NewManager(new Dictionary<string, object> { { "A", "a" }, { "B", "b" }, { "C", "c" } }))
                Assert.Equal(new object[] { "ab", "c" }, manager.GetValue(outer));
        }

        [Fact]
        public void DeferredDataIsResolvedOnlyWhenUsed()
        {
            Dictionary<string, object> fields = new Dictionary<string, object> { { "N", "1" } };
            using (ResolverManager manager = NewManager(fields))
            {
                // The deferred handle is resolved only when its value is read, so changing the
                // entry to "8" after making it still gives 8.
                RuntimeData deferred = manager.GetValueDeferred(Field("N", typeof(int)));
                RuntimeData<int> handle = (RuntimeData<int>)deferred.Convert(typeof(RuntimeData<int>), true);

                fields["N"] = "8";
                Assert.Equal(8, handle.Value);

                // Setting the value queues a write in FieldResolver. After Commit the entry holds
                // the int 9 rather than text, and converting the deferred handle to string gives
                // "9".
                handle.Value = 9;
                manager.Commit();
                Assert.Equal(9, fields["N"]);
                Assert.Equal("9", deferred.Convert(typeof(string), true));
            }
        }

        [Fact]
        public void ChangingOnlyTheTypeCodeChangesTheValueType()
        {
            string runtimeData = Field("Day", typeof(DayOfWeek));
            XElement element = XElement.Parse(runtimeData);

            using (ResolverManager manager = NewManager(new Dictionary<string, object> { { "Day", DayOfWeek.Friday } }))
            {
                Assert.Equal(DayOfWeek.Friday, manager.GetValue(runtimeData));
                // The "tc" attribute carries the value's TypeCode. Setting it to String makes the
                // value type string, so FieldResolver converts the stored Friday through
                // Convert.ChangeType to "Friday".
                element.SetAttributeValue("tc", (int)TypeCode.String);
                Assert.Equal("Friday", manager.GetValue(element.ToString()));
            }
        }

        [Fact]
        public void ResolvingFailsForUnknownResolversAndDeniedAccess()
        {
            using (ResolverManager manager = NewManager(new Dictionary<string, object> { { "A", "a" } }))
            {
                // An id with no registered resolver, a write to data built with canWrite false and
                // a read of data whose info denies reading each give InvalidOperationException.
                // JoinResolver overrides no OnSetValue, and setting through it gives
                // NotSupportedException. Text not built as runtime data gives ArgumentException.
                Assert.Throws<InvalidOperationException>(() => manager.GetValue(new RuntimeDataBuilder("unknown", "A").ToString()));
                Assert.Throws<InvalidOperationException>(() => manager.SetValue(Field("A", typeof(string), false), "b"));
                Assert.Throws<InvalidOperationException>(() => manager.GetValue(
                    new RuntimeDataBuilder(FieldId, "A", new RuntimeDataValueInfo(typeof(string), false, true, false)).ToString()));
                Assert.Throws<NotSupportedException>(() => manager.SetValue(Join(false), "b"));
                Assert.Throws<ArgumentException>(() => manager.GetValue("<Resolver>A</Resolver>"));
            }
        }
    }
}
