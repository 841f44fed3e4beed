/*
 * Stores flattened JSON documents in a SQL database through Designer stored procedures, with every
 * method opening its own Dac from static settings. Flatten walks a nested JObject, stamps each
 * object with an objectId and a qp path, replaces nested objects with their GUIDs down to
 * inclusionLevel and collects them in a dictionary. Unflatten reverses this by swapping GUID
 * references for the matching dictionary entries. The Execute methods add, fetch, update and
 * delete objects by session, and ExecuteTransaction wraps a callback on this repository in a
 * transaction. Reader-based methods are iterators, so their query runs only once the result is
 * enumerated.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Data;
using SourceCode.BeltaTia.SignalR.Types;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Using Directives

namespace SourceCode.BeltaTia.SignalR
{
    internal class SqlRepository : IRepository
    {
        #region Private Constants
        /// <summary>
        /// Name the Dac uses to find the connection string, not the connection string itself.
        /// </summary>
        private const string SqlConnectionStringName = "SqlCollabConnectionString";

        #endregion Private Constants

        #region Fields and Properties
        /// <summary>
        /// Stored procedure names; each must match a procedure in the database.
        /// </summary>
        private const string SQL_FetchObjects = "Designer.Collab_FetchObjects";
        private const string SQL_GetSessionId = "Designer.Collab_GetSessionId";
        private const string SQL_DeleteSession = "Designer.Collab_DeleteSession";
        private const string SQL_AddObject = "Designer.Collab_AddObject";
        private const string SQL_GetObjectByQP = "Designer.Collab_GetObjectByQP";
        private const string SQL_UpdateObject = "Designer.Collab_UpdateObject";
        private const string SQL_DeleteObject = "Designer.Collab_DeleteObject";
        private const string SQL_CheckInstructions = "Designer.Collab_CheckInstructions";
        private const string SQL_GetClientIdentifier = "Designer.GetClientIdentifier";
        private const string SQL_SaveClientIdentifier = "Designer.SaveClientIdentifier";
        private const string SQL_GetDeletedProcesses = "Designer.GetDeletedProcesses";

        /// <summary>
        /// Used when parsing ExecuteGetObjectByQP rows and when building InstructionArray
        /// parameters; ExecuteFetchObjects parses without them.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;
        /// <summary>
        /// Static, so each new repository overwrites the settings that every instance's CreateDac
        /// uses, and the last constructor's timeout applies to all.
        /// </summary>
        private static DacSettings _dacSettings;

        public int CollabFetchObjectLimit { get { return _collabFetchObjectLimit; } }
        /// <summary>
        /// Default of 20000, kept unless the constructor reads a nonzero Collab.FetchObjectLimit.
        /// </summary>
        private int _collabFetchObjectLimit = 20000;
        /// <summary>
        /// Default of 60, kept unless the constructor reads a nonzero Collab.DAC.CommandTimeout.
        /// </summary>
        private int _collabDacCommandTimeout = 60;
        #endregion Fields and Properties

        #region Constructor
        public SqlRepository(JsonSerializerSettings jsonSerializerSettings)
        {
            _jsonSerializerSettings = jsonSerializerSettings;

            var collabFetchObjectLimit = Utilities.GetConfigurationAppSettingAsInt("Collab.FetchObjectLimit");
            // A setting that reads as 0 keeps the default, so 0 can't be configured; a value of
            // 500 gives a limit of 500.
            _collabFetchObjectLimit = collabFetchObjectLimit == 0 ? _collabFetchObjectLimit : collabFetchObjectLimit;

            var collabDacCommandTimeout = Utilities.GetConfigurationAppSettingAsInt("Collab.DAC.CommandTimeout");
            _collabDacCommandTimeout = collabDacCommandTimeout == 0 ? _collabDacCommandTimeout : collabDacCommandTimeout;

            _dacSettings = new DacSettings();
            _dacSettings.ConnectionStringName = SqlConnectionStringName;
            _dacSettings.CommandTimeout = _collabDacCommandTimeout;
        }
        #endregion Constructor

        #region Methods
        private Dac CreateDac()
        {
            // A new Dac on each call; callers dispose it with using.
            return new Dac(_dacSettings);
        }

        private Guid GetSessionGuid(string objectReference)
        {
            // Takes the text between the first and second backslash: for "p\{36-character
            // GUID}\rest", start is 2 and end is 38, giving those 36 characters. With fewer than
            // two backslashes end is -1 and Substring throws ArgumentOutOfRangeException.
            var start = objectReference.IndexOf('\\') + 1;
            var end = objectReference.IndexOf('\\', start);
            var result = objectReference.Substring(start, end - start);
            return Guid.Parse(result);
        }

        public IEnumerable<Guid> GetDeletedProcesses(IEnumerable<Guid> processIds)
        {
            // Iterator: the procedure runs on first enumeration, and the Dac and reader stay open
            // until enumeration ends or the enumerator is disposed.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_GetDeletedProcesses, "JsonIds", new JsonIdArray(processIds)))
                while (reader.Read()) yield return reader.Get<Guid>(0);
        }

        public Guid GetSessionIdForProject(int projectId)
        {
            // Guid.Empty means no row came back, so callers test for it rather than for null.
            return ExecuteGetSessionId(projectId);
        }

        public Guid Flatten(string quickPath, JObject doc, ref Dictionary<Guid, JObject> results, int currentLevel = 0, int inclusionLevel = 2)
        {
            // Incremented on entry, so with the defaults the root runs at level 1 and flattens its
            // children, which run at level 2; since 2 is not below 2, their own nested objects
            // stay inline. A null doc returns Guid.Empty and adds nothing.
            currentLevel++;
            if (doc != null)
            {
                // An existing objectId is reused, so flattening again keeps the same IDs; GetId
                // throws on a string objectId that isn't a GUID.
                Guid objectID = !doc.GetId().HasValue ? Guid.NewGuid() : doc.GetId().Value;
                doc.SetId(objectID);
                doc.SetQP(quickPath); //Add the QP to the JSON document

                var properties = doc.Properties();
                // Works over a snapshot list, since property values are reassigned during the
                // loop.
                foreach (var property in properties.ToList())
                {
                    if (property.Value.IsList())
                    {
                        // The new contents are built separately, then the original array is
                        // cleared and refilled, so doc keeps the same JArray instance.
                        var jArray = new JArray();
                        var list = property.Value.GetList();
                        var index = 0;
                        foreach (var item in list.ToList())
                        {

                            JObject propDoc = item as JObject;
                            // Only object items are flattened, and only below inclusionLevel;
                            // primitives and deeper objects are copied unchanged.
                            if (propDoc != null && currentLevel < inclusionLevel)
                            {
                                // With quickPath "root", property "items" and an item whose
                                // internalId is 7, the path is root.items[{"internalId":7}]; the
                                // second item without internalId gets root.items[1].
                                var propertyQP = propDoc["internalId"] != null ?
                                    $"{quickPath}.{property.Name}[{{\"internalId\":{propDoc["internalId"]}}}]" :
                                    $"{quickPath}.{property.Name}[{index}]";

                                // The item is replaced by its GUID only when Flatten returns a
                                // non-empty ID; otherwise it is left out of the rebuilt array.
                                if (Guid.Empty != Flatten(propertyQP, propDoc, ref results, currentLevel, inclusionLevel))
                                    jArray.Add(propDoc.GetId().Value);
                            }
                            else
                                jArray.Add(item);
                            // Counts every item, non-objects included, so positional paths match
                            // positions in the original array.
                            index++;
                        }
                        list.Clear();
                        foreach (var item in jArray)
                            list.Add(item);
                    }
                    else if (property.Value.Type == JTokenType.Object && currentLevel < inclusionLevel)
                    {
                        // Nested object paths are dotted, e.g. root.owner for property owner under
                        // root.
                        var propertyQP = string.Format("{0}.{1}", quickPath, property.Name);

                        JObject propDoc = property.Value as JObject;
                        // The parent keeps only the child's GUID, a reference that Unflatten later
                        // resolves.
                        if (Guid.Empty != Flatten(propertyQP, propDoc, ref results, currentLevel, inclusionLevel))
                            doc[property.Name] = propDoc.GetId().Value;
                    }
                }

                // Added after the property loop, so children enter results before their parent; a
                // repeated objectId makes Dictionary.Add throw ArgumentException.
                results.Add(objectID, doc);
                return objectID;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Rebuilds nesting in place by replacing each GUID in arrays or property values with the
        /// matching entry from allObjects, recursing into it first. The dictionary's objects are
        /// changed themselves, so after this they no longer carry qp or objectId.
        /// </summary>
        public void Unflatten(Dictionary<Guid, JObject> allObjects, ref JObject doc)
        {
            // Removing these first keeps the object's own ID out of the reference scan below.
            doc.Remove("qp");
            doc.Remove("objectId");
            var properties = doc.Properties();
            foreach (var property in properties.ToList())
            {
                if (property.Value.IsList())
                {
                    var jArray = new JArray();
                    var list = property.Value.GetList();
                    foreach (var item in list)
                    {
                        // A string that parses as a GUID counts as a reference just like a native
                        // Guid token.
                        if (item.IsGuid())
                        {
                            var id = item.GetGuid().Value;
                            if (allObjects.ContainsKey(id))
                            {
                                var propDoc = allObjects[item.GetGuid().Value];
                                Unflatten(allObjects, ref propDoc);
                                jArray.Add(propDoc);
                            }
                            else
                                jArray.Add(id);
                        }
                        else
                        {
                            JObject propDoc = item as JObject;
                            if (propDoc != null)
                            {
                                Unflatten(allObjects, ref propDoc);
                                jArray.Add(propDoc);
                            }
                            else
                                jArray.Add(item);
                        }
                    }
                    list.Clear();
                    foreach (var item in jArray)
                        list.Add(item);
                }
                else if (property.Value.IsGuid() && property.Name != "objectId")
                {
                    var id = property.Value.GetGuid().Value;
                    if (allObjects.ContainsKey(id))
                    {
                        var propDoc = allObjects[property.Value.GetGuid().Value];
                        Unflatten(allObjects, ref propDoc);
                        doc[property.Name] = propDoc;
                    }
                }
                else
                {
                    // Inline objects, including those kept inline by Flatten's depth limit, are
                    // still walked so their qp and objectId are removed and their references
                    // resolved.
                    JObject propDoc = property.Value as JObject;
                    if (propDoc != null)
                        Unflatten(allObjects, ref propDoc);
                }
            }
        }

        public void DeleteRootObject(IRootObject rootObject)
        {
            // Guid.Parse throws FormatException if ObjectId isn't GUID text; the whole session
            // with that ID is deleted.
            ExecuteDeleteSession(Guid.Parse(rootObject.ObjectId));
        }

        public IEnumerable<KeyValuePair<Guid, JObject>> ExecuteFetchObjects(Guid sessionId)
        {
            // Yields column 0 as the key and column 1 parsed as JSON, using default settings
            // rather than _jsonSerializerSettings; lazy like the other readers.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_FetchObjects, "SessionID", sessionId))
                while (reader.Read()) yield return new KeyValuePair<Guid, JObject>(reader.GetGuid(0), JsonConvert.DeserializeObject<JObject>(reader.GetString(1)));
        }
        private Guid ExecuteGetSessionId(int projectId)
        {
            // Returns the first row's GUID and stops reading; no row gives Guid.Empty.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_GetSessionId, "ProjectId", projectId))
                while (reader.Read()) return reader.GetGuid(0);
            return Guid.Empty;
        }

        public void ExecuteDeleteSession(Guid sessionId)
        {
            using (var dac = CreateDac())
                dac.ExecuteNonQuery(SQL_DeleteSession, "SessionID", sessionId);
        }

        public void ExecuteAddObject(Guid sessionId, params JObject[] objects)
        {
            // The cast selects the IEnumerable overload; without it the call would bind back to
            // this params overload and recurse without end.
            ExecuteAddObject(sessionId, (IEnumerable<JObject>)objects);
        }

        public void ExecuteAddObject(Guid sessionId, IEnumerable<JObject> objects)
        {
            // Sends all instruction fields with the session ID, unlike ExecuteUpdateObject.
            using (var dac = CreateDac())
                dac.ExecuteNonQuery(SQL_AddObject,
                                    "SessionID", sessionId,
                                    "Objects", new InstructionArray(objects, _jsonSerializerSettings, InstructionArray.Fields.All));
        }

        public IEnumerable<JObject> ExecuteGetObjectByQP(string qp)
        {
            // Parses column 0 of each returned row with _jsonSerializerSettings, yielding one
            // object per row.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_GetObjectByQP, "QP", qp))
                while (reader.Read()) yield return JsonConvert.DeserializeObject<JObject>(reader.GetString(0), _jsonSerializerSettings);
        }
        public void ExecuteUpdateObject(params JObject[] objects)
        {
            // Cast for the same overload reason as ExecuteAddObject.
            ExecuteUpdateObject((IEnumerable<JObject>)objects);
        }

        public void ExecuteUpdateObject(IEnumerable<JObject> objects)
        {
            // Only the ObjectID and Json fields are sent, with no session ID.
            using (var dac = CreateDac())
                dac.ExecuteNonQuery(SQL_UpdateObject,
                                    "Objects", new InstructionArray(objects, _jsonSerializerSettings, InstructionArray.Fields.ObjectID | InstructionArray.Fields.Json));
        }

        void ExecuteDeleteObject(IEnumerable<Guid> objects)
        {
            // The IDs go through InstructionArray's GUID constructor, with no serializer settings.
            using (var dac = CreateDac())
                dac.ExecuteNonQuery(SQL_DeleteObject,
                                    "Objects", new InstructionArray(objects));
        }

        public IEnumerable<byte[]> CheckExecutedInstructions(Guid sessionID, IEnumerable<byte[]> hashes)
        {
            // Sends the hashes as a Sha1Array with the session ID and yields each byte array
            // returned, lazily.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_CheckInstructions, "SessionID", sessionID, "Instructions", new Sha1Array(hashes)))
                while (reader.Read()) yield return reader.Get<byte[]>(0);
        }

        public void ExecuteTransaction(Action<IRepository> transactional)
        {
            // Commit follows the callback, so if the callback throws, Commit is never reached. The
            // callback gets this repository, whose methods each create their own Dac.
            using (var dac = CreateDac())
                dac.ExecuteInTransaction(tran =>
                {
                    transactional(this);
                    tran.Commit();
                });
        }

        public T ExecuteTransaction<T>(Func<IRepository, T> transactional)
        {
            using (var dac = CreateDac())
            {
                // Captured by the lambda and returned once ExecuteInTransaction finishes; it stays
                // default(T) if the callback never completes.
                T result = default(T);
                dac.ExecuteInTransaction(tran =>
                {
                    result = transactional(this);
                    tran.Commit();
                });
                return result;
            }
        }

        public Guid? GetClientIdentifier(int id)
        {
            // First row's GUID, or null with no row, unlike ExecuteGetSessionId, which returns
            // Guid.Empty.
            using (var dac = CreateDac())
            using (var reader = dac.ExecuteReader(SQL_GetClientIdentifier, "Id", id))
                while (reader.Read()) return reader.GetGuid(0);
            return null;
        }

        public void SaveClientIdentifier(int id, Guid clientIdentifier, string userName)
        {
            // Writes the id, client GUID and user name in one non-query call.
            using (var dac = CreateDac())
                dac.ExecuteNonQuery(SQL_SaveClientIdentifier, "Id", id, "ClientIdentifier", clientIdentifier, "UserName", userName);
        }
        #endregion Methods
    }
}
