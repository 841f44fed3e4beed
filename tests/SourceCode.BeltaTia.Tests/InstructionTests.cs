using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SourceCode.BeltaTia.SignalR;
using SourceCode.Designer.Client;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The instruction hub's batch of designer edits, applied to a session's flattened objects held
    /// in memory in place of the collaboration database.
    /// </summary>
    public class InstructionTests
    {
        /// <summary>
        /// A RealProxy, over IRepository unless another type is given. Lookups by QP return the
        /// seeded objects whose QP matches exactly, and Flatten is handed to a real SqlRepository.
        /// Add and update calls are collected, and any other call returns null.
        /// </summary>
        private sealed class Store : RealProxy
        {
            private readonly SqlRepository _flattener = new SqlRepository(new JsonSerializerSettings());
            public readonly List<JObject> Objects = new List<JObject>();
            public readonly List<JObject> Added = new List<JObject>();
            public readonly List<JObject> Updated = new List<JObject>();

            public Store(Type type = null) : base(type ?? typeof(IRepository))
            {
            }

            public IRepository Repository => (IRepository)GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var args = call.Args;
                object result = null;
                switch (call.MethodName)
                {
                    case nameof(IRepository.ExecuteGetObjectByQP):
                        result = Objects.Where(o => o.GetQP() == (string)args[0]).ToList();
                        break;
                    case nameof(IRepository.Flatten):
                        var flattened = (Dictionary<Guid, JObject>)args[2];
                        result = _flattener.Flatten((string)args[0], (JObject)args[1], ref flattened, (int)args[3], (int)args[4]);
                        break;
                    case nameof(IRepository.ExecuteAddObject):
                        // The objects are the second argument of ExecuteAddObject but the first
                        // argument of ExecuteUpdateObject.
                        Added.AddRange((IEnumerable<JObject>)args[1]);
                        break;
                    case nameof(IRepository.ExecuteUpdateObject):
                        Updated.AddRange((IEnumerable<JObject>)args[0]);
                        break;
                }
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void AnInstructionBatchSetsAddsAndRemovesOnTheSessionObjectsAndWritesThemOnce()
        {
            var session = Guid.NewGuid();
            string rootQp = $"solution\\{session}\\Process";
            var root = JObject.Parse("{\"name\":\"old\",\"dataFields\":[\"kept\"]}");
            root.SetId(Guid.NewGuid());
            root.SetQP(rootQp);
            var store = new Store();
            store.Objects.Add(root);
            var handler = new InstructionHandler(store.Repository, new JsonSerializerSettings(), new SessionLogInfo(), new LoggerConfiguration().CreateLogger());
            // One parent instruction names the root's dataFields array for both the add and the
            // remove.
            var dataFields = new SimpleInstructionObject { ObjectReference = rootQp, PropertyName = "dataFields" };

            handler.SetSimpleProperty(new SimpleInstructionObject { ObjectReference = rootQp, PropertyName = "name", Value = "new" });
            var added = handler.AddObjects(new ArrayInstructionObject { ParentInstruction = dataFields, Index = 0, Objects = new[] { new SimpleInstructionObject { Json = "{\"name\":\"Amount\"}" } } });
            // The remove matches array entries by value, so the string "kept" is taken out and
            // reported as a removed id.
            var removed = handler.RemoveObjects(new ArrayInstructionObject { ParentInstruction = dataFields, Objects = new[] { new SimpleInstructionObject { Value = "kept" } } });
            // Nothing has been written yet: all three edits wait in the handler's cache until
            // ApplyInstructionTargetCache.
            Assert.Empty(store.Updated);
            handler.ApplyInstructionTargetCache();

            string id = Assert.Single(added.AddedObjectIds);
            var field = Assert.Single(store.Added);
            Assert.Equal(id, field.GetId().ToString());
            // The new object's QP is built from the parent's QP, the property name and the insert
            // index: the root QP followed by .dataFields[0].
            Assert.Equal($"{rootQp}.dataFields[0]", field.GetQP());
            Assert.Equal("kept", Assert.Single(removed.RemovedObjectIds));
            // The root is written once with both edits applied: the new name, and a dataFields
            // array that holds only the new object's id, with "kept" gone.
            var written = Assert.Single(store.Updated);
            Assert.Equal("new", (string)written["name"]);
            Assert.Equal(id, Assert.Single(written["dataFields"]).GetGuid().ToString());
        }

        [Fact]
        public void TheRichTextUpgradeOnLoadWritesElementFieldsAsMarkupText()
        {
            const string json = @"{ 'systemName': 'Leave', 'title': 'Leave', 'configuration': { 'dataFields': [] }, 'links': [],
                'nodes': [ { 'componentId': 40000, 'internalId': 1, 'systemName': 'Start', 'title': 'Start', 'isStartActivity': true,
                    'children': [ { 'componentId': 30007, 'configuration': { 'componentId': 30008, 'folioField': { 'componentId': 10008, 'smartFields': [
                        { 'componentId': 10013, 'name': 'b', 'attributes': [], 'children': [ { 'componentId': 10004, 'text': 'Leave' } ] } ] } } } ] } ] }";
            var upgrade = new V5RichTextUpgrade();
            // The designer client and the repository are both Store proxies, so the upgrade runs
            // with no designer server or database behind it.
            upgrade.Initialize((IDesignerClient)new Store(typeof(IDesignerClient)).GetTransparentProxy(), new Store().Repository, new JsonSerializerSettings());
            Assert.True(upgrade.IsValidUpgrade(4));

            upgrade.Upgrade(new UpgradeContext { OpenProject = new OpenProject(), RootObject = new RootObject { Json = json, ObjectId = Guid.NewGuid().ToString() } }, out var root);

            // The smart field named b with one text child is expected to become three text fields
            // in order: the opening tag, the text, then the closing tag.
            Assert.True(upgrade.Upgraded());
            var texts = JObject.Parse(root.Json).SelectTokens("$..folioField.smartFields[*].text").Select(t => (string)t);
            Assert.Equal(new[] { "<b>", "Leave", "</b>" }, texts);
        }
    }
}
