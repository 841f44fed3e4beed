using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;


namespace SourceCode.Authorization.Service
{
    class AuthorizationDataService : IK2DataService
    {
        private const string HostServerDB = "HostServerDB";
        IDataAccessProvider _provider;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SourceCode.Authorization.Service.AuthorizationDataService"/> class. This is a default implementation which references databases via
        /// the HostServer connection string.
        /// </summary>
        /// <param name="serviceProvider">The service provider from where any other services can be obtained.</param>
        internal AuthorizationDataService(IServiceProvider serviceProvider)
            : this(SqlDataAccessProvider.Default, serviceProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:SourceCode.Authorization.Service.AuthorizationDataService"/> class.
        /// </summary>
        /// <param name="dacProvider">The DAC provider for data access.</param>
        /// <param name="serviceProvider">The service provider from where any other services can be obtained.</param>
        internal AuthorizationDataService(IDataAccessProvider dacProvider, IServiceProvider serviceProvider)
        {
            // The service provider is required, but only the data access provider is kept.
            if (dacProvider == null)
                throw new ArgumentNullException("dacProvider");
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            _provider = dacProvider;
        }

        private Dac CreateDac()
        {
            // Every call creates a new Dac on the HostServerDB connection and disposes it when
            // done. No connection or transaction spans two methods, so multi-step changes are not
            // atomic.
            return new Dac(_provider, HostServerDB);
        }

        #region IK2DataService Members

        /// <summary>
        /// Deny rights.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void DenyClassRights(int identityID, 
                                    System.Guid classID, 
                                    long rights, 
                                    int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[DenyClassRights]", 
                    new object[] {
                        "ClassID", classID, 
                        "IdentityID", identityID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Deny rights.
        /// </summary>
        /// <param name="identityID">Identity to deny.</param>
        /// <param name="objectID">Object associated with permissions.</param>
        /// <param name="rights">Rights being denied.</param>
        /// <param name="sessionUserID">User performing the action.</param>
        public void DenyObjectRights(int identityID, Guid objectID, long rights, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[DenyObjectRights]",
                    new object[] { "ObjectID", objectID, "IdentityID", identityID, "Rights", rights, "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Grant rights.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void GrantClassRights(int identityID, 
                                     System.Guid classID, 
                                     long rights, 
                                     int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[GrantClassRights]",
                    new object[] {
                        "ClassID", classID, 
                        "IdentityID", identityID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Grant rights.
        /// </summary>
        /// <param name="identityID">Identity to grant.</param>
        /// <param name="objectID">Object associated with rights being granted.</param>
        /// <param name="rights">Rights being granted.</param>
        /// <param name="sessionUserID">User performing the operation.</param>
        public void GrantObjectRights(int identityID, Guid objectID, long rights, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[GrantObjectRights]",
                    new object[] { "ObjectID", objectID, "IdentityID", identityID, "Rights", rights, "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Revoke class rights for all identities.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void RevokeClassRights(System.Guid classID, 
                                      long rights, 
                                      int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                // Without an identity this calls the all-identities procedure. The overload below
                // calls the per-identity procedure.
                dac.ExecuteNonQuery(
                    "[Authorization].[RevokeClassRightsForAllIdentities]", 
                    new object[] { 
                        "ClassID", classID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Revoke class rights for an identity.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void RevokeClassRights(int identityID, 
                                      System.Guid classID, 
                                      long rights, 
                                      int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RevokeClassRights]", 
                    new object[] { 
                        "ClassID", classID, 
                        "IdentityID", identityID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID } );
            }
        }

        /// <summary>
        /// Revoke object rights for all identities.
        /// </summary>
        /// <param name="objectID">The object ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void RevokeObjectRights(System.Guid objectID, 
                                       long rights, 
                                       int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                // Revokes the given rights from every identity on the object.
                dac.ExecuteNonQuery(
                    "[Authorization].[RevokeObjectRightsForAllIdentities]", 
                    new object[] {
                        "ObjectID", objectID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID});
            }
        }

        /// <summary>
        /// Revoke object rights for an identity.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="rights">The rights.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void RevokeObjectRights(int identityID, 
                                       System.Guid objectID, 
                                       long rights, 
                                       int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RevokeObjectRights]", 
                    new object[] {
                        "ObjectID", objectID, 
                        "IdentityID", identityID, 
                        "Rights", rights, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// No longer track the specified action.
        /// </summary>
        /// <param name="actionID">The ID of the action.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void DeregisterAction(System.Guid actionID, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[DeregisterAction]",
                    new object[] { 
                        "ActionID", actionID, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// No longer track the specified class.
        /// </summary>
        /// <param name="classID">The ID of the class.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void DeregisterClass(System.Guid classID, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[DeregisterClass]",
                    new object[] {
                        "ClassID", classID, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// No longer track the specified object.
        /// </summary>
        /// <param name="objectID">The ID of the object.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>
        /// </remarks>
        public void DeregisterObject(System.Guid objectID, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[DeregisterObject]",
                    new object[] {
                        "ObjectID", objectID, 
                        "SessionUserID", sessionUserID } );
            }
        }

        /// <summary>
        /// Retrieve the specified action.
        /// </summary>
        /// <param name="actionID">The ID of the action.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IAuthorizationAction GetAction(System.Guid actionID)
        {
            IAuthorizationAction result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetAction]", 
                    new object[] { "ActionID", actionID }))
                {
                    result = AuthorizationAction.ReadAction(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve the specified action.
        /// </summary>
        /// <param name="actionName">The name of the action.</param>
        /// <param name="classID">The ID of the class with which the action is associated.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IAuthorizationAction GetAction(string actionName, System.Guid classID)
        {
            IAuthorizationAction result = null;

            using (Dac dac = CreateDac())
            {
                // The same procedure as GetAction(Guid), called with a different parameter set. It
                // looks the action up by name within a class.
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetAction]",
                    new object[] { "ActionName", actionName, "ClassID", classID }))
                {
                    result = AuthorizationAction.ReadAction(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve a list of actions.
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationAction> GetActions()
        {
            IEnumerable<IAuthorizationAction> result = null;

            using (Dac dac = CreateDac())
            {
               using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetActions]", 
                    new object[]{ }))
                {
                    // A null criteria value tells ReadActions that no filter applies.
                    result = AuthorizationAction.ReadActions(dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve a list of actions.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationAction> GetActions(System.Guid classID)
        {
            IEnumerable<IAuthorizationAction> result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetActions]", 
                    new object[] { "ClassID", classID }))
                {
                    result = AuthorizationAction.ReadActions(dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieve a list of actions based on a set of criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="sessionUserID">Action level sessionUserID param used to call matching
        /// sproc [Authorization].[GetActions].</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationAction> GetActions(Criteria criteria, int sessionUserID)
        {
            // The built SQL names its parameters in this dictionary. They are flattened into the
            // alternating name, value list that Dac expects, for example {"A":1,"B":2} becomes
            // ["A",1,"B",2]. Entries are added in the dictionary's enumeration order.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<object> dacParameters = new List<object>();
            IEnumerable<IAuthorizationAction> result = null;

            // The command text is produced from the criteria and executed as text. Only the values
            // placed in parameters are sent as SQL parameters.
            string builtCommand = CriteriaVisitor.BuildCommand(sessionUserID, CriteriaVisitor.ResultType.Action, criteria, parameters);

            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                dacParameters.Add(parameter.Key);
                dacParameters.Add(parameter.Value);
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = 
                dac.ExecuteReader(
                    CommandType.Text, 
                    builtCommand, 
                    dacParameters))
                {
                    result = AuthorizationAction.ReadActions(dataReader, criteria);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the specified class.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IAuthorizationClass GetClass(System.Guid classID)
        {
            IAuthorizationClass result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetClass]",
                    new object[] { "ClassID", classID }))
                {
                    result = AuthorizationClass.ReadClass(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the specified class.
        /// </summary>
        /// <param name="className">The name of the class.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IAuthorizationClass GetClass(string className)
        {
            IAuthorizationClass result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetClass]",
                    new object[] { "ClassName", className }))
                {
                    result = AuthorizationClass.ReadClass(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the class ACE for an identity.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IAuthorizationAce GetClassAce(int identityID, System.Guid classID)
        {
            IAuthorizationAce result = null;

            using (Dac dac = CreateDac())
            {
                // Uses the ACL procedure with an IdentityID filter. ReadAce is expected to turn
                // the filtered set into a single entry.
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetClassAcl]",
                    new object[] { "ClassID", classID, "IdentityID", identityID }))
                {
                    result = AuthorizationAce.ReadAce(EntityType.Class,  dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Get class's complete ACL.
        /// </summary>
        /// <param name="classID">The class ID.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationAce> GetClassAcl(System.Guid classID)
        {
            IEnumerable<IAuthorizationAce> result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                       "[Authorization].[GetClassAcl]",
                        new object[] { "ClassID", classID }))
                {
                    result = AuthorizationAce.ReadAcl(EntityType.Class, dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Get a list of classes.
        /// </summary>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationClass> GetClasses()
        {
            IEnumerable<IAuthorizationClass> result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetClasses]", 
                    new object[] { }))
                {
                    result = AuthorizationClass.ReadClasses(dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Get a list of classes based on a set of criteria.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="sessionUserID">Class level sessionUserID param used to call matching
        /// sproc [Authorization].[GetClasses].
        /// </param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public IEnumerable<IAuthorizationClass> GetClasses(Criteria criteria, int sessionUserID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<object> dacParameters = new List<object>();
            IEnumerable<IAuthorizationClass> result = null;

            // Same flattening as GetActions: names and values alternate in the list passed to Dac.
            string builtCommand = CriteriaVisitor.BuildCommand(sessionUserID, CriteriaVisitor.ResultType.Class, criteria, parameters);

            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                dacParameters.Add(parameter.Key);
                dacParameters.Add(parameter.Value);
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    CommandType.Text, 
                    builtCommand, 
                    dacParameters))
                {
                    result = AuthorizationClass.ReadClasses(dataReader, criteria);
                }
            }

            return result;
        }

        /// <summary>
        /// Get rights for a class.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// </returns>
        public long GetClassRights(int identityID, System.Guid classID)
        {
            long result = 0L;
            using (Dac dac = CreateDac())
            {
                // The scalar function's result is converted to long. The parameter names must
                // match the @IdentityID and @ClassID placeholders in the text.
                result = dac.ExecuteScalar<long>(
                    CommandType.Text,
                    "SELECT [Authorization].[GetClassRights] (@IdentityID, @ClassID)",
                    new object[] { "IdentityID", identityID, "ClassID", classID });
            }

            return result;
        }

        /// <summary>
        /// Gets the audit log.
        /// </summary>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <param name="criteria">The criteria.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAuditEntry> GetAuditLog(Criteria criteria, int sessionUserID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            var dacParameters = new List<object>();
            IEnumerable<IAuthorizationAuditEntry> result = null;

            // The audit query text and its parameters come from the criteria. The parameters are
            // flattened into name, value pairs below.
            string builtCommand = CriteriaVisitor.BuildCommand(sessionUserID, CriteriaVisitor.ResultType.AuditEntry, criteria, parameters);

            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                dacParameters.Add(parameter.Key);
                dacParameters.Add(parameter.Value);
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(CommandType.Text, builtCommand, dacParameters))
                {
                    result = AuthorizationAuditEntry.ReadAuditEntries(dataReader, criteria);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="objectID">The object ID.</param>
        /// <returns></returns>
        public IAuthorizationObject GetObject(Guid objectID)
        {
            IAuthorizationObject result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObject]",
                    new object[] { "ObjectID", objectID }))
                {
                    result = AuthorizationObject.ReadObject(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets an object by name, class id and whether the request is a document class object or a regular object in another class.
        /// Document Class objects for example are defined by [Authorization].[vwObjectEX].[ClassObjectName] NOT NULL, where as 
        /// Object information of other classes for example are defined by [Authorization].[vwObjectEX].[ClassObjectName] IS NULL
        /// For example: 
        /// 1. For a document class object, the [Name] column will contain 'Service:DocInstance_13383:Document' and the 
        /// [ClassObjectName] column will contain 'Service:DocInstance_13383:Document' as well. For object information in other 
        /// classes see examples 2-5
        /// 2. For an Activity object, the [Name] column will contain 'Activity13381.14'
        /// 3. For a Worklist object, the [Name] column will contain 'Process13381.12\ActivityInstance13401.1\Worklist'
        /// 4. For a SmartBox object, the [Name] column will contain 'SmartObject_ServerState'
        /// 5. For a Process object, the [Name] column will contain 'Process13381'
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="classId">The class id.</param>
        /// <param name="isClassObject">is class table object row</param>
        /// <returns></returns>
        public IAuthorizationObject GetObject(string name, Guid classId, bool isClassObject)
        {
            IAuthorizationObject result = null;

            using (Dac dac = CreateDac())
            {
                // IsClassObject selects between document-class objects and objects of other
                // classes that share the same name and class.
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObjectByName]",
                    new object[] { "Name", name, "ClassID", classId, "IsClassObject", isClassObject }))
                {
                    result = AuthorizationObject.ReadObject(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the object ACE.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="objectID">The object ID.</param>
        /// <returns></returns>
        public IAuthorizationAce GetObjectAce(int identityID, Guid objectID)
        {
            IAuthorizationAce result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObjectAcl]",
                    new object[] { "ObjectID", objectID, "IdentityID", identityID }))
                {
                    result = AuthorizationAce.ReadAce(EntityType.Object, dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the object ACL.
        /// </summary>
        /// <param name="objectID">The object ID.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAce> GetObjectAcl(Guid objectID)
        {
            IEnumerable<IAuthorizationAce> result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObjectAcl]",
                    new object[] { "ObjectID", objectID }))
                {
                    result = AuthorizationAce.ReadAcl(EntityType.Object, dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all type of entity ACL for given identity and its containers
        /// </summary>
        /// <param name="objectId">Object id</param>
        /// <param name="identityId">Identity for which ACL is queried</param>
        /// <param name="explicitlySetOnly">Flag to get explicitly set ACL</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAce> GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly)
        {
            IEnumerable<IAuthorizationAce> result = null;

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader =
                    dac.ExecuteReader(
                        "[Authorization].[GetEntityAclForIdentityAndContainers]",
                        new object[]
                        { "ObjectID", objectId, "IdentityID", identityId, "ExplicitlySetOnly", explicitlySetOnly }))
                {
                    // This ReadAcl overload takes no EntityType, unlike the class and object ACL
                    // readers. The result set mixes entity types.
                    result = AuthorizationAce.ReadAcl(dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Get object rights for an object.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="objectID">The object ID.</param>
        /// <returns></returns>
        public long GetObjectRights(int identityID, Guid objectID)
        {
            long result = 0L;

            using (Dac dac = CreateDac())
            {
                // The parameter names must match the placeholders in the SELECT text, because the
                // scalar function is called by text and not as a stored procedure.
                result = dac.ExecuteScalar<long>(
                    CommandType.Text, 
                    "SELECT [Authorization].[GetObjectRights] (@IdentityID, @ObjectID)", 
                    new object[] {"IdentityID", identityID, "ObjectID", objectID });
            }

            return result;
        }

        /// <summary>
        /// Gets the objects rights.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <param name="parentObjectID">The parent object ID.</param>
        /// <param name="objectIDs">The object ids.</param>
        /// <returns></returns>
        public Dictionary<Guid, long> GetObjectsRights(int identityID, Guid? classID, Guid? parentObjectID, IEnumerable<Guid> objectIDs)
        {
            // Rows are written by indexer, so a duplicate ObjectID from the function keeps the
            // last row's rights instead of throwing. Objects the function does not return are
            // simply absent from the dictionary.
            var odm = new Dictionary<Guid, long>();
            DataTable dataTable;

            using (Dac dac = CreateDac())
            {
                // The data table is filled inside the using block and the rows are read after the
                // Dac is disposed. This is possible because a DataTable holds its rows in memory.
                dataTable = dac.ExecuteDataTable(
                    CommandType.Text,
                    "SELECT [ObjectID], [Rights] FROM [Authorization].[GetObjectsRights] (@IdentityID, @ClassID, @ParentObjectID, @ObjectIDs)",
                    new object[] { "IdentityID", identityID, "ClassID", classID, "ParentObjectID", parentObjectID, "ObjectIDs", new IdsCollection(objectIDs) });
            }

            foreach (DataRow row in dataTable.Rows)
            {
                // These casts require non-null columns. ObjectID must be a uniqueidentifier and
                // Rights a bigint, otherwise the unboxing cast throws.
                var objectId = (Guid)row["ObjectID"];
                var rights = (long)row["Rights"];

                odm[objectId] = rights;
            }

            return odm;
        }

        /// <summary>
        /// Gets the objects rights.
        /// </summary>
        /// <param name="identityId">The identity id.</param>
        /// <param name="objectNameClassIdCollection">The object name class id collection.</param>
        /// <param name="includeClassObjects">if set to <c>true</c> [include class objects].</param>
        /// <returns></returns>
        IEnumerable<IAuthorizationObjectInfo> IK2DataService.GetObjectsRights(
            int identityId, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection, bool includeClassObjects)
        {
            // The empty list is only an initial value. If the reader call throws, the exception
            // propagates rather than returning it.
            IEnumerable<IAuthorizationObjectInfo> result = new List<IAuthorizationObjectInfo>();

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObjectInfosByName]",
                    new object[] { 
                                "IdentityID", identityId,
                                "ObjectNamesClasses", new NameIdCollection(
                                    from nid in objectNameClassIdCollection
                                        select new Tuple<string, Guid>(nid.Name, nid.ClassId)), 
                                "IncludeClassObjects", includeClassObjects
                            }))
                {
                    result = AuthorizationObjectInfo.ReadObjectInfos(dataReader);
                }
            }

            return result;
        }

        /// <summary>
        /// Get objects by parent and/or class.
        /// </summary>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="authClass">The authentication class.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject, IAuthorizationClass authClass)
        {
            // A missing class or parent is sent as Guid.Empty rather than null, so the stored
            // procedure must treat Guid.Empty as "any".
            Guid classID = Guid.Empty;
            Guid parentObjectID = Guid.Empty;
            IEnumerable<IAuthorizationObject> result = null;

            if (authClass != null)
            {
                classID = authClass.ID;
            }

            if (parentObject != null)
            {
                parentObjectID = parentObject.ID;
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(
                    "[Authorization].[GetObjects]",
                    new object[] { "ClassID", classID, "Parent_ObjectID", parentObjectID }))
                {
                    result = AuthorizationObject.ReadObjects(dataReader, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the objects.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationObject> GetObjects(Criteria criteria, int sessionUserID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            var dacParameters = new List<object>();
            IEnumerable<IAuthorizationObject> result = null;

            // The criteria become the command text plus named parameters. The parameters are
            // flattened pairwise for Dac.
            string builtCommand = CriteriaVisitor.BuildCommand(sessionUserID, CriteriaVisitor.ResultType.Object, criteria, parameters);

            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                dacParameters.Add(parameter.Key);
                dacParameters.Add(parameter.Value);
            }

            using (Dac dac = CreateDac())
            {
                using (IDataReader dataReader = dac.ExecuteReader(CommandType.Text, builtCommand, dacParameters))
                {
                    result = AuthorizationObject.ReadObjects(dataReader, criteria);
                }
            }
            return result;
        }

        /// <summary>
        /// Is authorized for class.
        /// </summary>
        /// <param name="identityID">The identity ID.</param>
        /// <param name="classID">The class ID.</param>
        /// <param name="rights">The rights.</param>
        /// <remarks>
        /// </remarks>
        /// <returns>
        /// <c>true</c> if [is authorized for class] [the specified identity ID]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAuthorizedForClass(int identityID, System.Guid classID, long rights)
        {
            bool result = false;
            using (Dac dac = CreateDac())
            {
                // The function result is converted to bool. The rights value is passed as a long
                // bit mask and is not checked here.
                result = dac.ExecuteScalar<bool>(
                    CommandType.Text, 
                    "SELECT [Authorization].[IsAuthorizedForClass] (@IdentityID, @ClassID, @Rights)", 
                    new object[] {"IdentityID", identityID, "ClassID", classID, "Rights", rights });
            }

            return result;
        }

        /// <summary>
        /// Checks to see if and identity has rights to the specified object.
        /// </summary>
        /// <param name="identityID">Identity available to the action.</param>
        /// <param name="objectID">Object available to the action.</param>
        /// <param name="rights">Rights available to the action.</param>
        /// <returns>
        /// True if the identity is authorized for the rights of the object.
        /// </returns>
        public bool IsAuthorizedForObject(int identityID, Guid objectID, long rights)
        {
            bool result = false;
            using (Dac dac = CreateDac())
            {
                result = dac.ExecuteScalar<bool>(
                    CommandType.Text,
                    "SELECT [Authorization].[IsAuthorizedForObject] (@IdentityID, @ObjectID, @Rights)",
                    new object[] { "IdentityID", identityID, "ObjectID", objectID, "Rights", rights });
            }

            return result;
        }

        /// <summary>
        /// Register a new action.
        /// </summary>
        /// <param name="name">The action to register.</param>
        /// <param name="actionID">Action id.</param>
        /// <param name="classID">Class ID.</param>
        /// <param name="mask">Mask of rights.</param>
        /// <param name="sessionUserID">User performing the action.</param>
        /// <returns></returns>
        public System.Guid RegisterAction(string name, System.Guid actionID, System.Guid classID, long mask, int sessionUserID)
        {
            // A Guid.Empty actionID is replaced with a new Guid, which is the one registered and
            // returned.
            if (actionID.Equals(Guid.Empty))
            {
                actionID = System.Guid.NewGuid();
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RegisterAction]",
                    new object[] {
                        "ActionID", actionID, 
                        "ClassID", classID, 
                        "Mask", mask, 
                        "Name", name, 
                        "SessionUserID", sessionUserID });
            }

                return actionID;
        }

        /// <summary>
        /// Register a new class.
        /// </summary>
        /// <param name="name">The name of the class to register.</param>
        /// <param name="classID">The class ID to be assigned to the Class</param>
        /// <param name="parentClassID">The parent class ID (Use Empty Guid when there is no parent class)</param>
        /// <param name="inherit">whether the class will automatically inherit rights from its parent class.</param>
        /// <param name="propagate">whether the class will propagate rights it inherits to its parent class.</param>
        /// <param name="ownerID">The identity id of the owner (Use 0 for when there is no owner)</param>
        /// <param name="sessionUserID">The session user making the change.</param>
        /// <returns></returns>
        public System.Guid RegisterClass(System.String name, System.Guid classID, System.Guid parentClassID, bool inherit, bool propagate, int ownerID, int sessionUserID)
        {
            // An empty classID makes the method generate a new Guid, and that generated ID is the
            // one returned. Callers that pass Guid.Empty must use the return value to find the
            // class.
            if (classID.Equals(Guid.Empty))
            {
                classID = System.Guid.NewGuid();
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RegisterClass]",
                    new object[] { 
                        "ClassID", classID, 
                        "Name", name, 
                        "Inherit", inherit, 
                        "Propagate", propagate, 
                        "Parent_ClassID", parentClassID, 
                        "Owner_IdentityID", ownerID > 0 ? new Nullable<int>(ownerID) : default(int?), 
                        "SessionUserID", sessionUserID });
                        
            }

            return classID;
        }

        /// <summary>
        /// Registers the object.
        /// </summary>
        /// <param name="name">The name of the class.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="objectID">Guid of the new object.</param>
        /// <param name="classID">The class you want to belong to. The following Guids are defined:
        /// 00000000-0000-0000-ffff-ffffffffffff - Catch-all Class
        /// 00000000-0000-0002-ffff-ffffffffffff - Worklist Class
        /// 00000003-78e3-8318-a0ad-d75cbffdb8b2 - MI Class
        /// 00000005-78e3-8318-a0ad-d75cbffdb8b2 - Socket Class
        /// 00000008-78e3-8318-a0ad-d75cbffdb7b2 - Process Class
        /// 00000008-78e3-8318-a0ad-d75cbffdb8b2 - Activity Class
        /// 00000021-78e3-8318-a0ad-d75cbffdb7b2 - Role Class
        /// 00000025-78e3-8318-a0ad-d75cbffdb7b2 - Document Class
        /// 00000026-78e3-8318-a0ad-d75cbffdb8b2 - UserInformation Class
        /// 00000027-78e3-8318-a0ad-d75cbffdb8b2 - Identity Class
        /// 00000028-78e3-8318-a0ad-d75cbffdb7b2 - Role Resolution Class
        /// 00000036-78e3-8318-a0ad-d75cbffdb7b2 - Certificate Class
        /// 00000037-78e3-8318-a0ad-d75cbffdb7b2 - Encryption Keys Class
        /// 00000038-78e3-8318-a0ad-d75cbffdb7b2 - Code Signing Class</param>
        /// <param name="parentObjectID">The object to inherit rights from.</param>
        /// <param name="inherit">True to inherit permissions from parent, false otherwise.</param>
        /// <param name="propagate">True to propegate parent permissions, false otherwise.</param>
        /// <param name="ownerID">Identity owner.</param>
        /// <param name="sessionUserID">Identity changing ownership.</param>
        /// <returns></returns>
        public Guid RegisterObject(string name, string displayName, Guid objectID, Guid classID, Guid parentObjectID, bool inherit, bool propagate, int ownerID, int sessionUserID)
        {
            // A Guid.Empty objectID gets a freshly generated Guid, which is returned. A non-empty
            // ID is passed through as given.
            if (objectID.Equals(Guid.Empty))
            {
                objectID = System.Guid.NewGuid();
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RegisterObject]",
                    new object[] { 
                        "ObjectID", objectID, 
                        "Name", name,
                        "DisplayName", displayName,
                        "ClassID", classID,
                        "Parent_ObjectID", parentObjectID, 
                        "Inherit", inherit, 
                        "Propagate", propagate, 
                        "Owner_IdentityID", ownerID > 0 ? new Nullable<int>(ownerID) : default(int?), 
                        "SessionUserID", sessionUserID });
            }

            return objectID;
        }

        /// <summary>
        /// Update an existing action.
        /// </summary>
        /// <param name="actionInstance">The action to be updated.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        /// <remarks>This method is the equivelant of updating the ActionGuid, Name and Mask fields in the
        /// Authorization.Action table in a row identified by an ActionGuid.
        /// </remarks>
        public void UpdateAction(IAuthorizationAction actionInstance, int sessionUserID)
        {
            if (actionInstance == null)
            {
                throw new ArgumentNullException("actionInstance");
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[UpdateAction]",
                    new object[] {
                        "ActionID", actionInstance.ID,
                        "ClassID", actionInstance.Class.ID,
                        "Name", actionInstance.Name,
                        "Mask", actionInstance.Mask,
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Update an existing class.
        /// </summary>
        /// <param name="classInstance">The class to update.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        public void UpdateClass(
            IAuthorizationClass classInstance,
            int sessionUserID)
        {
            if (classInstance == null)
            {
                throw new ArgumentNullException("classInstance");
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[UpdateClass]", 
                    new object[] { 
                        "ClassID",classInstance.ID,   
                        "Name",classInstance.Name,    
                        "Inherit",classInstance.Inherit,   
                        "Propagate",classInstance.Propagate, 
                        "Parent_ClassID",classInstance.ParentClass.ID,  
                        "Owner_IdentityID", (classInstance.Owner == null || classInstance.Owner.ID == 0) ? (object)null : (object)classInstance.Owner.ID,
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Updates an existing object.
        /// </summary>
        /// <param name="objectInstance">The object instance.</param>
        /// <param name="sessionUserID">The session user ID.</param>
        public void UpdateObject(IAuthorizationObject objectInstance,
            int sessionUserID)
        {
            if (objectInstance == null)
            {
                throw new ArgumentNullException("objectInstance");
            }

            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[UpdateObject]",
                    new object[] {
                        "ObjectID",objectInstance.ID,   
                        "Parent_ObjectID",objectInstance.ParentObject.ID,
                        "ClassID",objectInstance.Class.ID,   
                        "Inherit",objectInstance.Inherit,   
                        "Propagate",objectInstance.Propagate,   
                        "Owner_IdentityID", (objectInstance.Owner == null || objectInstance.Owner.ID == 0) ? (object)null : (object)objectInstance.Owner.ID,
                        "Name", objectInstance.Name,
                        "DisplayName", objectInstance.DisplayName,
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Disable object inheritance.
        /// </summary>
        /// <param name="objectID">The object ID.</param>
        /// <param name="clearInheritedACEs">if set to <c>true</c> [clear inherited ac es].</param>
        /// <param name="sessionUserID">The session user ID.</param>
        public void BreakObjectInheritance(Guid objectID, bool clearInheritedACEs, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                // clearInheritedACEs is passed to the procedure, which decides what to do with the
                // inherited entries.
                dac.ExecuteNonQuery(
                    "[Authorization].[BreakObjectInheritance]",
                    new object[] { 
                        "ObjectID", objectID, 
                        "ClearInheritedACEs", clearInheritedACEs,
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Enable object inheritance.
        /// </summary>
        /// <param name="objectID">The object ID.</param>
        /// <param name="clearInheritedACEs">if set to <c>true</c> [clear inherited ac es].</param>
        /// <param name="sessionUserID">The session user ID.</param>
        public void RestoreObjectInheritance(System.Guid objectID, bool clearInheritedACEs, int sessionUserID)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery(
                    "[Authorization].[RestoreObjectInheritance]",
                    new object[] { 
                        "ObjectID", objectID, 
                        "ClearInheritedACEs", clearInheritedACEs, 
                        "SessionUserID", sessionUserID });
            }
        }

        /// <summary>
        /// Creates a role.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="displayName">The role display name.</param>
        /// <param name="description">The role description.</param>
        /// <param name="guid">The role guid.</param>
        /// <param name="userFQN">The calling users FQN.</param>
        /// <param name="members">The roles members.</param>
        /// <returns></returns>
        public IAuthorizationRoleDefinition CreateRole(string roleName, string displayName, string description, Guid guid, string userFQN, IEnumerable<IIdentityReference> members)
        {
            // An empty name is rejected with ArgumentNullException as well, not only a null one.
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            if (string.IsNullOrEmpty(userFQN))
            {
                throw new ArgumentNullException("userFQN");
            }

            // Guid.Empty is replaced before the call, so the Guid.Empty check in the parameter
            // list below never fires. The guid returned with the role is the one sent to the
            // database.
            if (guid == Guid.Empty)
                guid = Guid.NewGuid();

            using (Dac dac = CreateDac())
            {
                using (IDataReader reader = dac.ExecuteReader(
                    "[Authorization].[CreateRole]", 
                    new object[] { 
                        "Name", roleName, 
                        "DisplayName", string.IsNullOrEmpty(displayName) ? roleName : displayName,
                        "Description", description,
                        "Guid", guid != Guid.Empty ? guid : Guid.NewGuid(),
                        "RoleMembers", new IdentityReferenceArrayValue(members), 
                        "UserFQN", userFQN }))
                {
                    // ReadRole reads everything it needs before returning, so disposing the reader
                    // and Dac here does not lose any data.
                    return ReadRole(reader);
                }
            }
        }

        /// <summary>
        /// Deletes a role.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="userFQN">UserFQN performing the operation.</param>
        public void DeleteRole(string roleName, string userFQN)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            if (string.IsNullOrEmpty(userFQN))
            {
                throw new ArgumentNullException("userFQN");
            }

            using (Dac dac = CreateDac())
            {
                // Roles are deleted by name. The calling user's FQN goes with the request.
                dac.ExecuteNonQuery(
                    "[Authorization].[DeleteRole]",
                    new object[] {
                        "Name", roleName,
                        "UserFQN", userFQN });
            }
        }

        /// <summary>
        /// Gets a role by its name.
        /// </summary>
        /// <param name="roleName">Name of the role.</param>
        /// <param name="userFQN">User fqn performing the operation.</param>
        /// <returns>
        /// A role.
        /// </returns>
        public IAuthorizationRoleDefinition GetRole(string roleName, string userFQN)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            if (string.IsNullOrEmpty(userFQN))
            {
                throw new ArgumentNullException("userFQN");
            }

            using (Dac dac = CreateDac())
            {
                // Returns null when no role row comes back, because ReadRole returns null for an
                // empty first result set.
                using (IDataReader reader = dac.ExecuteReader(
                    "[Authorization].[GetRole]", 
                    new object[] { 
                        "Name", roleName,
                        "UserFQN", userFQN }))
                {
                    return ReadRole(reader);
                }
            }
        }

        /// <summary>
        /// Gets all the defined roles of a service instance.
        /// </summary>
        /// <returns>
        /// A lit of roles.
        /// </returns>
        public IEnumerable<IAuthorizationRoleDefinition> GetRoles()
        {
            using (Dac dac = CreateDac())
            {
                // The role set and the member set are returned in one batch, in the order
                // ReadRoles consumes them. Changing that order, or the column names, breaks the
                // reader. SET NOCOUNT ON keeps row-count messages from appearing as extra results.
                using (IDataReader reader = dac.ExecuteReader(CommandType.Text, 
                    @"
                    SET NOCOUNT ON;
                    SET XACT_ABORT ON;

                    SELECT
                    [ID]
                    ,[Guid]
                    ,[Name]
                    ,[DisplayName]
                    ,[Description]
                    ,[CreatedBy]
                    ,[CreatedDateUTC]
                    ,[ModifiedBy]
                    ,[ModifiedDateUTC]
                    FROM
                    [Authorization].[Role]
                    ORDER BY [DisplayName];

                    SELECT
                    [ID]
                    ,[RoleID]
                    ,[FQN]
                    ,[Type]
                    FROM
                    [Authorization].[RoleMember]
                    ORDER BY [FQN];", new object[0]))
                {
                    // The method returns from inside the using blocks. ReadRoles builds a complete
                    // list first, so the reader and Dac are disposed only after every row has been
                    // read.
                    return ReadRoles(reader);
                }
            }
        }

        /// <summary>
        /// Updates an existing role.
        /// </summary>
        /// <param name="role">The role.</param>
        /// <param name="userFQN">User fqn performing the operation.</param>
        public void UpdateRole(IAuthorizationRoleDefinition role, string userFQN)
        {
            if (role == null)
            {
                throw new ArgumentNullException("role");
            }

            if (string.IsNullOrEmpty(userFQN))
            {
                throw new ArgumentNullException("userFQN");
            }

            using (Dac dac = CreateDac())
            {
                // The role is identified by Name. Guid is sent as a value alongside it.
                dac.ExecuteNonQuery(
                    "[Authorization].[UpdateRole]",
                    new object[] {
                        "Name", role.Name,
                        "DisplayName", string.IsNullOrEmpty(role.DisplayName) ? role.Name : role.DisplayName,
                        "Description", role.Description,
                        "Guid", role.Guid,
                        "RoleMembers", new IdentityReferenceArrayValue(role.Members),
                        "UserFQN", userFQN });
            }
        }

        #endregion

        /// <summary>
        /// Reads at most one role from the first result set and attaches every row of the second
        /// result set as its member. Member rows are not checked against the role's ID. Returns
        /// null when the first set is empty, and in that case the member set is never read.
        /// </summary>
        private static IAuthorizationRoleDefinition ReadRole(IDataReader dataReader)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // Ordinals are looked up before Read. A result set that lacks one of these columns
            // throws here, even if it would return no rows.
            int idOrdinal = dataReader.GetOrdinal("ID");
            int guidOrdinal = dataReader.GetOrdinal("Guid");
            int nameOrdinal = dataReader.GetOrdinal("Name");
            int displayNameOrdinal = dataReader.GetOrdinal("DisplayName");
            int descriptionOrdinal = dataReader.GetOrdinal("Description");
            int createdByOrdinal = dataReader.GetOrdinal("CreatedBy");
            int createdDateOrdinal = dataReader.GetOrdinal("CreatedDateUTC");
            int modifiedByOrdinal = dataReader.GetOrdinal("ModifiedBy");
            int modifiedDateOrdinal = dataReader.GetOrdinal("ModifiedDateUTC");

            // Only the first row is used. Any further role rows in the first result set are
            // skipped when NextResult moves on.
            if (dataReader.Read())
            {
                // The first result set holds the role itself.
                var role = new AuthorizationRoleDefinition
                {
                    ID = dataReader.GetInt32(idOrdinal),
                    Guid = dataReader.GetGuid(guidOrdinal),
                    Name = dataReader.GetString(nameOrdinal),
                    DisplayName = dataReader.GetString(displayNameOrdinal),
                    Description = dataReader.GetString(descriptionOrdinal),
                    CreatedBy = dataReader.GetString(createdByOrdinal),
                    CreatedDateUtc = dataReader.GetDateTime(createdDateOrdinal),
                    ModifiedBy = dataReader.GetString(modifiedByOrdinal),
                    ModifiedDateUtc = dataReader.GetDateTime(modifiedDateOrdinal),
                };

                // Get the role members
                if (dataReader.NextResult())
                {
                    int memberIdOrdinal = dataReader.GetOrdinal("ID");
                    int memberFqnOrdinal = dataReader.GetOrdinal("FQN");
                    int memberTypeOrdinal = dataReader.GetOrdinal("Type");

                    while (dataReader.Read())
                    {
                        // The Type column is read with GetByte, so the stored column must be a
                        // tinyint. A wider type makes this cast fail.
                        var identityReference = new IdentityReference(dataReader.GetInt32(memberIdOrdinal),
                            new FQName(dataReader.GetString(memberFqnOrdinal)),
                            (IdentityType)dataReader.GetByte(memberTypeOrdinal), true);
                        role.Members.Add(identityReference);
                    }
                }

                return role;
            }

            return null;
        }

        /// <summary>
        /// Reads two result sets from one reader: the first holds roles, the second holds members
        /// keyed by RoleID. Column names must match those selected in GetRoles. An empty first set
        /// gives an empty list, and any members then have nowhere to attach.
        /// </summary>
        private static IEnumerable<IAuthorizationRoleDefinition> ReadRoles(IDataReader dataReader)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var roles = new List<IAuthorizationRoleDefinition>();

            // Ordinals are resolved once before the loop. GetOrdinal throws if a column is
            // missing, even when the result set has no rows.
            int idOrdinal = dataReader.GetOrdinal("ID");
            int guidOrdinal = dataReader.GetOrdinal("Guid");
            int nameOrdinal = dataReader.GetOrdinal("Name");
            int displayNameOrdinal = dataReader.GetOrdinal("DisplayName");
            int descriptionOrdinal = dataReader.GetOrdinal("Description");
            int createdByOrdinal = dataReader.GetOrdinal("CreatedBy");
            int createdDateOrdinal = dataReader.GetOrdinal("CreatedDateUTC");
            int modifiedByOrdinal = dataReader.GetOrdinal("ModifiedBy");
            int modifiedDateOrdinal = dataReader.GetOrdinal("ModifiedDateUTC");

            while (dataReader.Read())
            {
                // The first result set holds the roles.
                var role = new AuthorizationRoleDefinition
                {
                    ID = dataReader.GetInt32(idOrdinal),
                    Guid = dataReader.GetGuid(guidOrdinal),
                    Name = dataReader.GetString(nameOrdinal),
                    DisplayName = dataReader.GetString(displayNameOrdinal),
                    Description = dataReader.GetString(descriptionOrdinal),
                    CreatedBy = dataReader.GetString(createdByOrdinal),
                    CreatedDateUtc = dataReader.GetDateTime(createdDateOrdinal),
                    ModifiedBy = dataReader.GetString(modifiedByOrdinal),
                    ModifiedDateUtc = dataReader.GetDateTime(modifiedDateOrdinal),
                };

                roles.Add(role);
            }

            // Get the role members
            if (dataReader.NextResult())
            {
                int memberIdOrdinal = dataReader.GetOrdinal("ID");
                int mRoleIdOrdinal = dataReader.GetOrdinal("RoleID");
                int memberFqnOrdinal = dataReader.GetOrdinal("FQN");
                int memberTypeOrdinal = dataReader.GetOrdinal("Type");

                while (dataReader.Read())
                {
                    var identityReference = new IdentityReference(dataReader.GetInt32(memberIdOrdinal),
                        new FQName(dataReader.GetString(memberFqnOrdinal)),
                        (IdentityType)dataReader.GetByte(memberTypeOrdinal), true);
                    // Members are matched to roles by the role's integer ID, not by position. Each
                    // member row scans the role list, so the cost grows with roles times members.
                    // Rows whose RoleID has no matching role in the first result set are dropped
                    // silently, because the null-conditional call skips the Add.
                    var matchingRole = roles.FirstOrDefault(r => r.ID == dataReader.GetInt32(mRoleIdOrdinal));
                    matchingRole?.Members.Add(identityReference);
                }
            }
            return roles;
        }
    }
}
