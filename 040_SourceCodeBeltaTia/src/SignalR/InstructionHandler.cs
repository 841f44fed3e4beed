/*
 * Edits the JSON objects that a batch of designer instructions points at, and reports for each
 * instruction which object ids it touched, added or removed. Every public edit finds its targets
 * through GetTargets, so all instructions in one batch that name the same object reference change
 * the same JObject instances in memory. New nested objects are flattened and stored at once
 * through AddObject. Property edits on the targets reach the repository only when
 * ApplyInstructionTargetCache runs, which writes every cached object in one call and empties the
 * cache. Callers therefore run all the edits first and apply them last, once per batch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SourceCode.WebDesigner.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Applies a batch of designer instructions to the flattened objects of a collaboration session.
    /// The objects an instruction targets are found by their quick path (qp) and kept in a cache,
    /// which ApplyInstructionTargetCache writes back once for the whole batch.
    /// </summary>
    class InstructionHandler : IInstructionHandler
    {
        private readonly IRepository _repository;
        private readonly JsonSerializerSettings _jsonSerializerSettings;
        private readonly SessionLogInfo _session;
        private readonly ILogger _logger;
        /// <summary>
        /// Maps an object reference to the objects it resolved to. It lives until
        /// ApplyInstructionTargetCache clears it, so it spans one batch of instructions.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<JObject>> _targetCache = new Dictionary<string, IEnumerable<JObject>>();

        public InstructionHandler(IRepository repository, JsonSerializerSettings jsonSerializerSettings, SessionLogInfo session, ILogger logger)
        {
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
            _session = session;
            _logger = logger;
        }

        /// <summary>
        /// Each target gets the value under PropertyName, replacing any token already there. A null
        /// Value stores an explicit JSON null instead of removing the property. With no targets,
        /// the result has an empty TargettedObjectIds list.
        /// </summary>
        public IInstructionResult SetSimpleProperty(SimpleInstructionObject instructionObject)
        {
            var result = NewResult();
            foreach (var target in GetTargets(instructionObject.ObjectReference))
            {
                target[instructionObject.PropertyName] = instructionObject.Value == null ? JValue.CreateNull() : JToken.FromObject(instructionObject.Value);
                result.TargettedObjectIds.Add(target.GetId().ToString());
            }
            return result;
        }

        public IInstructionResult SetComplexProperty(SimpleInstructionObject instructionObject)
        {
            var result = NewResult();
            foreach (var target in GetTargets(instructionObject.ObjectReference))
            {
                // The JSON is parsed again for each target, so every target receives its own token
                // and, for an object, its own newly stored child.
                var value = ParseValue(instructionObject.Json);
                var complex = value as JObject;
                if (complex != null)
                {
                    // An object value is not nested in the target. It is flattened and stored as a
                    // separate object whose quick path is the target's path plus the property
                    // name, and the property holds only the returned id. With several targets,
                    // ComplextObjectId ends up holding the id made for the last one.
                    var id = AddObject($"{target.GetQP()}.{instructionObject.PropertyName}", complex);
                    target[instructionObject.PropertyName] = id;
                    result.ComplextObjectId = id.ToString();
                }
                else
                {
                    // Arrays, plain values and the null that an empty Json gives are stored inline
                    // in the target.
                    target[instructionObject.PropertyName] = value;
                }
                result.TargettedObjectIds.Add(target.GetId().ToString());
            }
            return result;
        }

        public IInstructionResult AddObjects(ArrayInstructionObject instruction)
        {
            var result = NewResult();
            var parent = instruction.ParentInstruction;
            foreach (var target in GetTargets(parent.ObjectReference))
            {
                var list = GetOrCreateList(target, parent.PropertyName);
                // Clamps the requested position into 0..Count. With a list of 3 items, an Index of
                // 7 becomes 3 (append) and -2 becomes 0.
                var index = Math.Max(0, Math.Min(instruction.Index, list.Count));
                foreach (var item in instruction.Objects)
                {
                    var value = ParseValue(item.Json);
                    var added = value as JObject;
                    if (added != null)
                    {
                        // The quick path uses the position the object is inserted at, for example
                        // Items[2] for the third slot.
                        var id = AddObject($"{target.GetQP()}.{parent.PropertyName}[{index}]", added);
                        list.Insert(index, id);
                        result.AddedObjectIds.Add(id.ToString());
                    }
                    else
                    {
                        list.Insert(index, value);
                    }
                    // Advancing the position keeps the items in their given order: inserting A
                    // then B at 1 leaves A at 1 and B at 2.
                    index++;
                }
                result.TargettedObjectIds.Add(target.GetId().ToString());
            }
            return result;
        }

        public IInstructionResult RemoveObjects(ArrayInstructionObject instruction)
        {
            var result = NewResult();
            var parent = instruction.ParentInstruction;
            foreach (var target in GetTargets(parent.ObjectReference))
            {
                var list = GetOrCreateList(target, parent.PropertyName);
                foreach (var item in instruction.Objects)
                {
                    // An object is named by its id (its object reference); a plain value by itself.
                    var match = list.FirstOrDefault(token => token.IsGuid()
                        ? string.Equals(token.GetGuid().ToString(), item.ObjectReference, StringComparison.OrdinalIgnoreCase)
                        : JToken.DeepEquals(token, item.Value == null ? JValue.CreateNull() : JToken.FromObject(item.Value)));
                    // Only the first match is removed for each item, so removing a repeated value
                    // twice needs two items. An item with no match is skipped without error.
                    if (match != null)
                    {
                        list.Remove(match);
                        // Removed objects are reported by their GUID text and plain values by
                        // their JSON text.
                        result.RemovedObjectIds.Add(match.IsGuid() ? match.GetGuid().ToString() : match.ToString());
                    }
                }
                result.TargettedObjectIds.Add(target.GetId().ToString());
            }
            return result;
        }

        public IEnumerable<KeyValuePair<string, IEnumerable<JObject>>> GetInstructionTargetCache()
        {
            return _targetCache;
        }

        public void ApplyInstructionTargetCache()
        {
            // All cached targets are written, including ones an instruction resolved but left
            // unchanged, because the cache does not track which objects were edited.
            var objects = _targetCache.Values.SelectMany(targets => targets).ToList();
            if (objects.Count > 0)
            {
                _logger.Debug("{0} - Writing {1} changed objects\n\t{2}", LogMessageCategory.UIDesigner, objects.Count, _session);
                _repository.ExecuteUpdateObject(objects);
            }
            // Clearing makes the next batch reload its targets from the repository. If
            // ExecuteUpdateObject throws, this line is not reached and the cache keeps its
            // objects.
            _targetCache.Clear();
        }

        private static InstructionResult NewResult()
        {
            // The lists start empty so the edit methods can Add to them without null checks.
            return new InstructionResult { TargettedObjectIds = new List<string>(), AddedObjectIds = new List<string>(), RemovedObjectIds = new List<string>() };
        }

        private IEnumerable<JObject> GetTargets(string objectReference)
        {
            IEnumerable<JObject> targets;
            if (!_targetCache.TryGetValue(objectReference, out targets))
            {
                // ToList runs the query once and fixes the instances, so every later instruction
                // in the batch edits these same objects. An empty result is cached too, so a
                // reference that matches nothing is queried only once per batch.
                targets = _repository.ExecuteGetObjectByQP(objectReference).ToList();
                _targetCache.Add(objectReference, targets);
            }
            return targets;
        }

        private JToken ParseValue(string json)
        {
            // A null or empty string gives a JSON null token. Other text is parsed with the shared
            // serializer settings and throws on invalid JSON.
            return string.IsNullOrEmpty(json) ? JValue.CreateNull() : JsonConvert.DeserializeObject<JToken>(json, _jsonSerializerSettings);
        }

        private static JArray GetOrCreateList(JObject target, string propertyName)
        {
            // A missing property, or one holding anything but an array, is replaced by a new empty
            // array. The array is attached to the target before it is returned, so inserts into it
            // land in the target.
            var list = target[propertyName] as JArray;
            if (list == null)
            {
                list = new JArray();
                target[propertyName] = list;
            }
            return list;
        }

        /// <summary>
        /// Flattens a new object under the quick path and stores its pieces in the session that the
        /// path names (solutionId\sessionId\...).
        /// </summary>
        private Guid AddObject(string quickPath, JObject value)
        {
            var flattened = new Dictionary<Guid, JObject>();
            // Flatten fills the dictionary with the objects to store and returns the id that the
            // caller then puts in the parent property or list.
            var id = _repository.Flatten(quickPath, value, ref flattened, 0, 2);
            // The session id is the path segment after the first backslash: x\y\z gives y. A path
            // without a backslash throws IndexOutOfRangeException, and a segment that is not a
            // GUID throws FormatException.
            _repository.ExecuteAddObject(Guid.Parse(quickPath.Split('\\')[1]), flattened.Values);
            return id;
        }
    }
}
