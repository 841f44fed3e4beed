/*
 * Declares how workflow design objects are held as JObject values within sessions that are keyed
 * by Guid, along with client identifiers and executed-instruction hashes. Implementations are
 * disposable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// The workflow design provider's contract (WorkflowDesignProvider implements it).
    /// </summary>
    public interface IWorkflowDesignProvider : IDisposable
    {
        /// <summary>
        /// One overload takes a params array and the other a sequence, and UpdateObject below
        /// offers the same pair.
        /// </summary>
        void AddObject(Guid sessionId, params JObject[] objects);
        void AddObject(Guid sessionId, IEnumerable<JObject> objects);
        /// <summary>
        /// Takes a sequence of byte-array hashes for a session and returns a sequence of byte
        /// arrays.
        /// </summary>
        IEnumerable<byte[]> CheckExecutedInstructions(Guid sessionID, IEnumerable<byte[]> hashes);
        void DeleteRootObject(IRootObject rootObject);
        void DeleteSession(Guid sessionId);
        IEnumerable<JObject> ExecuteGetObjectByQP(string qp);
        IEnumerable<KeyValuePair<Guid, JObject>> FetchObjects(Guid sessionId);
        Guid? GetClientIdentifier(int id);
        IEnumerable<Guid> GetDeletedProcesses(IEnumerable<Guid> processIds);
        Guid GetSessionIdForProject(int projectId);
        void SaveClientIdentifier(int id, Guid clientIdentifier, string userName);
        /// <summary>
        /// Unlike AddObject, updates take no session id.
        /// </summary>
        void UpdateObject(params JObject[] objects);
        void UpdateObject(IEnumerable<JObject> objects);
    }
}
