using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using System;
using System.Collections.Generic;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IRepository
    {
        int CollabFetchObjectLimit { get; }

        /// <summary>
        /// Returns pairs of object id and object for one editing session; how many come back is
        /// bounded by CollabFetchObjectLimit.
        /// </summary>
        IEnumerable<KeyValuePair<Guid, JObject>> ExecuteFetchObjects(Guid sessionId);

        /// <summary>
        /// Runs the given work against this repository as one transaction, so a group of adds,
        /// updates and deletes succeeds or fails together.
        /// </summary>
        void ExecuteTransaction(Action<IRepository> transactional);

        T ExecuteTransaction<T>(Func<IRepository, T> transactional);

        void DeleteRootObject(IRootObject rootObject);

        Guid GetSessionIdForProject(int projectId);

        /// <summary>
        /// Takes instruction hashes for a session and returns those already recorded as executed,
        /// letting a caller skip replaying them.
        /// </summary>
        IEnumerable<byte[]> CheckExecutedInstructions(Guid sessionID, IEnumerable<byte[]> hashes);

        /// <summary>
        /// Returns the subset of the given process ids that are deleted.
        /// </summary>
        IEnumerable<Guid> GetDeletedProcesses(IEnumerable<Guid> processIds);

        IEnumerable<JObject> ExecuteGetObjectByQP(string qp);

        void ExecuteUpdateObject(IEnumerable<JObject> objects);

        void ExecuteUpdateObject(params JObject[] objects);

        /// <summary>
        /// Adds objects under the given session id; the update overloads take no session.
        /// </summary>
        void ExecuteAddObject(Guid sessionId, params JObject[] objects);

        void ExecuteAddObject(Guid sessionId, IEnumerable<JObject> objects);

        void ExecuteDeleteSession(Guid sessionId);

        /// <summary>
        /// Takes a json document, its quick path and flattens it as child properties and return root object id
        /// </summary>
        /// <param name="quickPath">the quick path of root object</param>
        /// <param name="doc">the json representation of  source document</param>
        Guid Flatten(string quickPath, JObject doc, ref Dictionary<Guid, JObject> results, int currentLevel = 0, int inclusionLevel = 0);

        /// <summary>
        /// Unflatten a json properties to property structure
        /// </summary>
        void Unflatten(Dictionary<Guid, JObject> allObjects, ref JObject doc);

        Guid? GetClientIdentifier(int id);

        void SaveClientIdentifier(int id, Guid clientIdentifier, string userName);
    }

    /// <summary>
    /// Explicit values start at one, so zero is never a defined instruction type.
    /// </summary>
    public enum InstructionTypes
    {
        SetSimpleProperty = 1,
        SetComplexProperty = 2,
        AddObjects = 3,
        RemoveObjects = 4
    }
}
