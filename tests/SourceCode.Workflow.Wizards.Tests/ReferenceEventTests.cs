/*
 * Exercises the reference event design model against the nested Counter type. It covers how stored
 * instance types match, how a TypeCache filters an assembly's types and members, and how steps
 * built from reflected constructors and methods are linked through the names their instances are
 * stored under. Renaming an output on an edited clone then carries the new name into the steps
 * that read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design.ReferenceEvent2;
using SourceCode.Workflow.ReferenceEvent;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    public class ReferenceEventTests
    {
        /// <summary>
        /// Gives one constructor parameter, a readable property, and a method with a plain
        /// parameter, an out parameter and a return value, so each kind shows up in the steps built
        /// from it.
        /// </summary>
        public class Counter
        {
            public Counter(int start) { Total = start; }
            public int Total { get; set; }
            public int Add(int amount, out string text) { Total += amount; text = Total.ToString(); return Total; }
        }

        [Fact]
        public void InstanceStorageInheritsFromAssignableOrUnresolvedTypesOnly()
        {
            var stored = new InstanceStorageInfo("ex", new RuntimeTypeInformation(typeof(ArgumentException)));

            // ArgumentException derives from Exception, so the check passes, while string is
            // refused.
            Assert.True(stored.InheritsFrom(new RuntimeTypeInformation(typeof(Exception))));
            Assert.False(stored.InheritsFrom(new RuntimeTypeInformation(typeof(string))));
            // A type that cannot be resolved is accepted rather than refused, so unknown types
            // never block a match.
            Assert.True(stored.InheritsFrom(new RuntimeTypeInformation("No.Such.Type", "No.Such.Assembly")));
        }

        [Fact]
        public void ConstructorCacheListsTheReferencedTypesConstructors()
        {
            // The first delegate keeps only Counter, the second accepts every member, and the last
            // lists constructors as the cached members.
            var cache = new TypeCache(t => t == typeof(Counter), m => true, t => t.GetConstructors());

            TypeCache.CachedType type = cache.GetTypes(typeof(Counter).Assembly, () => false).Single();

            Assert.Equal(typeof(Counter), type.Type);
            // The signature shows the short type name followed by each parameter's type and name,
            // for example "Counter(Int32 start)".
            Assert.Equal("Counter(Int32 start)", RuntimeMethodInformation.FromMethodBase(type.Single()).MethodSignature);
        }

        [Fact]
        public void StepsListParametersAndOutputsAndPassRenamesToTheStepsThatReadThem()
        {
            var referenceEvent = new SourceCode.Workflow.ReferenceEvent.ReferenceEvent();
            ReferenceEventStep create = RuntimeMethodInformation.FromMethodBase(typeof(Counter).GetConstructor(new[] { typeof(int) })).CreateStep(null);
            // A constructor step gets an extra parameter named "new" after "start", which holds
            // the created instance.
            Assert.Equal(new[] { "start", "new" }, create.Parameters.Select(x => x.Name));
            Assert.Contains(create.BeforeProperties, x => x.Name == "Total" && x.AllowRetrieve);
            // Storing the new instance under "counter" makes it an output that later steps can
            // call through.
            create.Parameters[1].StoreInstance = "counter";
            referenceEvent.EventItem.Steps.Add(create);

            ReferenceEventStep add = RuntimeMethodInformation.FromMethodBase(typeof(Counter).GetMethod("Add")).CreateStep(new RuntimeTypeInformation(typeof(Counter)));
            add.InstanceCall = "counter";
            referenceEvent.EventItem.Steps.Add(add);

            // The return value is listed last, after the plain parameter and the out parameter.
            Assert.Equal(new[] { "amount", "text", null }, add.Parameters.Select(x => x is ReferenceEventReturnParameter ? null : x.Name));
            Assert.True(add.Parameters[0].AllowRetrieve && !add.Parameters[0].AllowStore);
            // A plain parameter can only be retrieved into, while an out parameter can only be
            // stored from.
            Assert.True(add.Parameters[1].AllowStore && !add.Parameters[1].AllowRetrieve);
            Assert.Equal("counter.Add(amount, text)", add.Description);
            Assert.Equal("counter", create.GetOutputs().Single().StoreName);
            // The shared name "counter" links the two steps in both directions.
            Assert.Same(add, create.GatherDependants().Values.Single());
            Assert.Same(create, add.GatherDependancies().Values.Single());

            // The clone is edited and put in place of the first step before ApplyRenames runs,
            // following the order this test uses.
            ReferenceEventStep edit = create.Clone<ReferenceEventStep>();
            edit.Parameters[1].StoreInstance = "total";
            edit.RenamedOutputParameters.Add(new KeyValuePair<string, string>("counter", "total"));
            referenceEvent.EventItem.Steps[0] = edit;
            edit.ApplyRenames();

            // The rename reaches the dependent step's InstanceCall, while the original step keeps
            // "counter", so the clone does not share that parameter with it.
            Assert.Equal("total", add.InstanceCall);
            Assert.Equal("counter", create.Parameters[1].StoreInstance);
            Assert.Same(add, edit.GatherDependants().Values.Single());
        }
    }
}
