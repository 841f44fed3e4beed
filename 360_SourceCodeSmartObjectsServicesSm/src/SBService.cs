/*
 * Implements a SmartObject service whose object definitions and instance data live in a SQL
 * database reached through the "sqlconnection" setting. GetConfigSection registers the settings;
 * DescribeSchema reads serialized definitions through ServiceObjectDefinitionStore, deserializes
 * them, and gives each object five generated methods. When all objects are loaded, it also adds a
 * data security object and an extend object for editing definitions. Extend creates, updates or
 * deletes definitions, and Execute sorts each call's properties into id, save, auto and delete
 * lists, validates them, and hands them to ExecuteMethod, which calls ServiceObjectInstanceStore.
 * ServicePackage.IsSuccessful and ServiceMessages are the shared error channel: steps set them,
 * and later steps often check them and return early.
 */
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Services.SmartBox.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
	/// SmartBox ServiceAssemblyBase runs the GetConfigSection, DescribeSchema, Extend, and Execute methods of Service Base.
	/// </summary>
    public class SBService : ServiceAssemblyBase
    {
        /// <summary>
        /// Digit budget for encrypted numbers. DescribeSchema uses it as the upper bound for the
        /// decimal-place setting, and CheckDecimalPrecision allows this many digits minus the
        /// decimal places before the point. For example, with 4 decimal places, 14 whole digits are
        /// allowed.
        /// </summary>
        internal const int EncryptedDecimalMaxWholeDigits = 18;
        /// <summary>
        /// Upper bound on the SqlDecimal precision of an encrypted Number value; a larger precision
        /// yields "TooLargeDecimalValue".
        /// </summary>
        internal const int DecimalMaxPrecision = 18;

		#region constructors
		/// <summary>
		/// Initializes a new instance of the SBService class.
		/// </summary>
		public SBService()
		{
			// Lets the host pass a bulk input table. Execute skips its id and value checks
			// whenever ServicePackage.BulkInputTable is set, and ExecuteMethod's Create does not
			// raise "NoValueProperties" for bulk input.
			CanBulkInsert = true;
		}
		#endregion constructors

		#region methods
		/// <summary>
		/// The host invokes this method to get the configuration section of SmartBox
		/// It will add the defined parameters in the snippet to the Service properties
		/// </summary>
		/// <returns>the configuration section of SmartBox, this section is the value of Configuration string of the Service</returns>
		public override string GetConfigSection()
		{
			// Registers every key read back later: sqlconnection by DescribeSchema, Extend and
			// Execute; the two throw flags by Execute; differentSQLServer by DescribeSchema and
			// Execute.
			Service.ServiceConfiguration.Add("sqlconnection", true, "", true);
			// Execute parses this value with Boolean.Parse without first checking that the key
			// exists, so it must hold text such as "true" or "false".
			Service.ServiceConfiguration.Add("throwErrorNothingLoaded", false, false);
            // Execute reads this only if the key is present and defaults to false otherwise. It
            // becomes store.ThrowCreateError, which decides whether an empty Create or Save
            // reports "NoValueProperties".
            Service.ServiceConfiguration.Add("throwErrorNothingCreated", false);
            Service.ServiceConfiguration.Add("differentSQLServer", false);
            // The base class builds the configuration string from the entries just added.
            return base.GetConfigSection();
		}		

		/// <summary>
		/// The host invokes this method to describe the schema
		/// </summary>
		/// <returns>Formatted xml describing the schema</returns>
		public override string DescribeSchema()
		{
            // A missing connection string marks the package failed but does not return. The
            // service is still named, and the store is still built with a null connection string.
            if (Service.ServiceConfiguration["sqlconnection"] == null)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "ConnectionStringRequired"), MessageSeverity.Error);
            }
            else
            {
                // Check if connectionstring is valid.
                var connectionStringBuilder = new SqlConnectionStringBuilder();
                // Assigning ConnectionString makes SqlConnectionStringBuilder parse the
                // keyword/value syntax and throw ArgumentException when it is malformed. No
                // connection is opened here, so a well-formed string for an unreachable server
                // passes this check.
                try
                {
                    connectionStringBuilder.ConnectionString = Service.ServiceConfiguration["sqlconnection"].ToString();
                }
                catch (ArgumentException)
                {
                    // Failure is recorded, but the method goes on to define the service and query
                    // the store.
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "InvalidConnectionString"));
                }
            }

            #region service definition
            // The service name is fixed and does not depend on any setting.
            Service.Name = "SmartBoxService";
            Service.MetaData.DisplayName = SmartBoxResources.ServiceDisplayName;
            #endregion service definition
            
            #region check config

            // Connection string to database
            string connectionString = (string)Service.ServiceConfiguration["sqlconnection"];

            // databasetype is optional and defaults to DatabaseType.Sql. A present value is parsed
            // case-insensitively, so "sql" gives DatabaseType.Sql. A name that matches no member
            // throws ArgumentException, which this method does not catch.
            string i = (string)Service.ServiceConfiguration["databasetype"];
            DatabaseType dbtype;
            if (i != null)
            {
                dbtype = (DatabaseType)Enum.Parse(typeof(DatabaseType), i, true);
            }
            else
            {
                dbtype = DatabaseType.Sql;
            }

            // These fixed values are only range-checked here. Extend and Execute pass the same
            // values, with the time precision, to SBMappings.GetMappings.
            int c = 100;
            int d = 2;
            int precision = 0;
            // TryParse leaves precision at 0 when "timeprecision" is missing or not numeric, and 0
            // passes the 0 to 7 check below.
            int.TryParse((string)Service.ServiceConfiguration["timeprecision"], out precision);

            // Each range failure returns an empty schema string at once, unlike the
            // connection-string errors above, which let the method continue.
            if (c < 1 || c > 4000)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "InvalidTextLength"), MessageSeverity.Error);
                return "";
            }

            if (d < 0 || d > EncryptedDecimalMaxWholeDigits)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "InvalidDecimalPlaces"), MessageSeverity.Error);
                return "";
            }

            // Time precision must lie between 0 and 7. For example, "9" produces
            // "InvalidTimePrecision" and an empty result.
            if (precision < 0 || precision > 7)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "InvalidTimePrecision"), MessageSeverity.Error);
                return "";
            }

            var differentSQLServer = false;
            // Parsed only when the key is present. Boolean.Parse accepts "True" or "false" in any
            // case and throws FormatException for other text.
            if (Service.ServiceConfiguration.Contains("differentSQLServer"))
            {
                differentSQLServer = Boolean.Parse(Service.ServiceConfiguration["differentSQLServer"].ToString());
            }
            // The store receives the package so it can record its own messages on the same
            // ServicePackage.
            ServiceObjectDefinitionStore store = new ServiceObjectDefinitionStore(connectionString, ServicePackage, dbtype, differentSQLServer);

            // If the host already passed service objects, only the first one is reloaded by name;
            // otherwise every stored definition is loaded.
            if (Service.ServiceObjects != null && Service.ServiceObjects.Count > 0)
            {
                // *** LOAD ****
                string _ServiceObject = "";

                // connect
                try
                {
                    // GetObject returns the serialized XML of the named definition. If it throws,
                    // "CannotConnectDB" plus the exception text is recorded, and the empty-result
                    // check below then also adds "CannotFindObject" and returns.
                    _ServiceObject = store.GetObject(Service.ServiceObjects[0].Name);
                }
                catch (Exception ex)
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "CannotConnectDB") + ex.Message);
                }
                // Both a failed lookup and an empty definition end here, and the method returns an
                // empty string without calling base.DescribeSchema.
                if (string.IsNullOrEmpty(_ServiceObject))
                {
                    string[] property = {Service.ServiceObjects[0].Name};
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "CannotFindObject", property));
                    return String.Empty;
                }
                else
                {
                    // The deserialized collection replaces the objects the host passed in, so the
                    // host's copy of the object is discarded in favour of the stored definition.
                    using (XmlReader reader2 = XmlReader.Create(new StringReader(_ServiceObject)))
                    {
                        // This call is outside any try block, so malformed stored XML makes the
                        // serializer throw out of DescribeSchema.
                        ServiceObjects service = (ServiceObjects)DeSerializeObject(typeof(ServiceObjects), reader2);
                        Service.ServiceObjects = service;
                    }
                    // generate methods
                    foreach (ServiceObject serviceObject in Service.ServiceObjects)
                    {
                        // Version is cleared and Active is set before BuildServiceMethods adds the
                        // Create, Save, Delete, Load and GetList methods to each object.
                        serviceObject.Version = "";
                        serviceObject.Active = true;
                        BuildServiceMethods(serviceObject);
                    }
                }
            }
            else
            {
                // *** LOAD ALL ****
                // Get Service Objects from SQL
                XmlDocument _ServiceObjects = new XmlDocument();
                // connect
                try
                {
                    // Any exception from the store or from parsing its XML records
                    // "CannotConnectDB" and returns an empty schema.
                    _ServiceObjects.LoadXml(store.GetObjects());
                }
                catch (Exception ex)
                {
                    ServicePackage.IsSuccessful = false;
                    ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "CannotConnectDB") + ex.Message);
                    return string.Empty;
                }

                // CreateNavigator().ReadSubtree() gives the XmlSerializer a reader over the whole
                // loaded document.
                ServiceObjects serviceObjects = (ServiceObjects)DeSerializeObject(typeof(ServiceObjects), _ServiceObjects.CreateNavigator().ReadSubtree());
                Service.ServiceObjects = serviceObjects;
                // generate methods
                foreach (ServiceObject serviceObject in Service.ServiceObjects)
                {
                    serviceObject.Version = "";
                    serviceObject.Active = true;
                    BuildServiceMethods(serviceObject);
                }

                // The security object is added after the generation loop, so it gets none of the
                // generated CRUD methods. Its definition comes entirely from
                // SmartBoxDataSecurity.GetServiceObject.
                SmartBoxDataSecurity security = new SmartBoxDataSecurity();
                Service.ServiceObjects.Create(security.GetServiceObject());

                // build extend object
                ExtendObject secObject = new ExtendObject();
                secObject.Type = SmartBoxResources.ExtendObjType;
                secObject.MetaData.DisplayName = SmartBoxResources.ExtendObjDisplayName;
                secObject.ExtendMethods.Add(BuildExtendMethod("Create", SmartBoxResources.CreateDisplay, SmartBoxResources.CreateDescription, MethodType.create));
                secObject.ExtendMethods.Add(BuildExtendMethod("Save", SmartBoxResources.UpdateDisplay, SmartBoxResources.UpdateDescription, MethodType.update));
                secObject.ExtendMethods.Add(BuildExtendMethod("Delete", SmartBoxResources.DeleteDisplay, SmartBoxResources.DeleteDescription, MethodType.delete));
                secObject.ExtendMethods.Add(BuildExtendMethod("Load", SmartBoxResources.ReadDisplay, SmartBoxResources.ReadDescription, MethodType.read));
                secObject.ExtendMethods.Add(BuildExtendMethod("GetList", SmartBoxResources.ListDisplay, SmartBoxResources.ListDescription, MethodType.list));
                Service.ServiceExtend.ExtendObjects.Add(secObject);
                _ServiceObjects = null;
            }
            #endregion check config
            // base.DescribeSchema serializes the populated Service. Any failure is rethrown with
            // the same message and the original exception as its inner exception.
            try
            {
                return base.DescribeSchema();
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
		}
        
        /// <summary>
        /// Generates the five standard methods from each property's "autonumber" and "uniqueid"
        /// service properties. Both are unboxed as bool, so a property lacking either entry or
        /// holding another type makes the cast throw.
        /// </summary>
        private void BuildServiceMethods(ServiceObject obj)
        {
            #region create
            Method createMethod = new Method();
            createMethod.Name = "Create";
            createMethod.MetaData.DisplayName = SmartBoxResources.CreateDisplay;
            createMethod.MetaData.Description = SmartBoxResources.CreateDescription;
            createMethod.Type = MethodType.create;
            foreach (Property p in obj.Properties)
            {
                // For Create, autonumber properties are returned, and uniqueid properties that are
                // not autonumber are required. Every property is an input. For example, a Text
                // property with uniqueid true and autonumber false becomes a required input.
                if ((bool)p.MetaData.ServiceProperties["autonumber"])
                {
                    createMethod.ReturnProperties.Add(p);
                }
                else if ((bool)p.MetaData.ServiceProperties["uniqueid"])
                {
                    createMethod.Validation.RequiredProperties.Add(p);
                }
                // Extend types are compared by their enum names. A Number property is added to the
                // returns even when it is not an id.
                if (p.ExtendType.ToString() == ExtendType.Number.ToString())
                {
                    createMethod.ReturnProperties.Add(p);
                }
                createMethod.InputProperties.Add(p);
            }
            obj.Methods.Create(createMethod);
            #endregion create

            #region update
            // Save follows exactly the same input, return and required rules as Create.
            Method updateMethod = new Method();
            updateMethod.Name = "Save";
            updateMethod.MetaData.DisplayName = SmartBoxResources.UpdateDisplay;
            updateMethod.MetaData.Description = SmartBoxResources.UpdateDescription;
            updateMethod.Type = MethodType.update;
            foreach (Property p in obj.Properties)
            {
                if ((bool)p.MetaData.ServiceProperties["autonumber"])
                {
                    updateMethod.ReturnProperties.Add(p);
                }
                else if ((bool)p.MetaData.ServiceProperties["uniqueid"])
                {
                    updateMethod.Validation.RequiredProperties.Add(p);
                }
                if (p.ExtendType.ToString() == ExtendType.Number.ToString())
                {
                    updateMethod.ReturnProperties.Add(p);
                }
                updateMethod.InputProperties.Add(p);
            }
            obj.Methods.Create(updateMethod);
            #endregion update

            #region delete
            Method deleteMethod = new Method();
            deleteMethod.Name = "Delete";
            deleteMethod.MetaData.DisplayName = SmartBoxResources.DeleteDisplay;
            deleteMethod.MetaData.Description = SmartBoxResources.DeleteDescription;
            deleteMethod.Type = MethodType.delete;
            foreach (Property p in obj.Properties)
            {
                // Delete takes only id properties, whether autonumber or uniqueid, as required
                // inputs and returns nothing.
                if ((bool)p.MetaData.ServiceProperties["autonumber"] || (bool)p.MetaData.ServiceProperties["uniqueid"])
                {
                    deleteMethod.Validation.RequiredProperties.Add(p);
                    deleteMethod.InputProperties.Add(p);
                }
            }
            obj.Methods.Create(deleteMethod);
            #endregion delete

            #region read
            Method readMethod = new Method();
            readMethod.Name = "Load";
            readMethod.MetaData.DisplayName = SmartBoxResources.ReadDisplay;
            readMethod.MetaData.Description = SmartBoxResources.ReadDescription;
            readMethod.Type = MethodType.read;
            foreach (Property p in obj.Properties)
            {
                // Load requires the id properties as inputs and returns every property, id or not.
                if ((bool)p.MetaData.ServiceProperties["autonumber"] || (bool)p.MetaData.ServiceProperties["uniqueid"])
                {
                    readMethod.Validation.RequiredProperties.Add(p);
                    readMethod.InputProperties.Add(p);
                }
                readMethod.ReturnProperties.Add(p);
            }
            obj.Methods.Create(readMethod);
            #endregion read

            #region list
            Method listMethod = new Method();
            listMethod.Name = "GetList";
            listMethod.MetaData.DisplayName = SmartBoxResources.ListDisplay;
            listMethod.MetaData.Description = SmartBoxResources.ListDescription;
            listMethod.Type = MethodType.list;
            // GetList accepts every property as an input filter and returns every property.
            // Nothing is required.
            foreach (Property p in obj.Properties)
            {
                listMethod.InputProperties.Add(p);
                listMethod.ReturnProperties.Add(p);
            }
            obj.Methods.Create(listMethod);
            #endregion list
        }

		/// <summary>
		/// The host invokes this method to execute the CRUD when a Metadata object is required to be created or modified
		/// </summary>
		public override void Extend()
		{
            #region Security

            // Find username
            string userName = "";
            // If reading the authenticated user name throws, the package is marked failed but
            // processing continues with an empty user name.
            try
            {
                userName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
            }
            catch
            {
                ServicePackage.IsSuccessful = false;
            }

            #endregion Security

            #region check config

            // Connection string to database
            string connectionString = (string)Service.ServiceConfiguration["sqlconnection"];

            // The database type is resolved with the same rule as in DescribeSchema:
            // case-insensitive parse, or Sql when the key is absent.
            string i = (string)Service.ServiceConfiguration["databasetype"];
            DatabaseType dbtype;
            if (i != null)
            {
                dbtype = (DatabaseType)Enum.Parse(typeof(DatabaseType), i, true);
            }
            else
            {
                dbtype = DatabaseType.Sql;
            }

            int c = 100;
            int d = 2;
            int precision = 0;
            int.TryParse((string)Service.ServiceConfiguration["timeprecision"], out precision);

            // The mappings carry the database type, the fixed lengths and the time precision. The
            // helper uses them to turn extend properties into object properties, and the store
            // uses them for storage.
            SBMappings mappings = SBMappings.GetMappings(dbtype, c, d, precision);
            
            // This store is built with the mappings, the package and the database type. Its flags
            // are passed as literal false values instead of being read from configuration.
            ServiceObjectDefinitionStore store = new ServiceObjectDefinitionStore(connectionString, mappings, false, ServicePackage, dbtype, false);            
            #endregion check config

            // The request type is the same for every extend object in the loop, so each object
            // goes through the same branch.
            foreach (ExtendObject serviceObject in Service.ServiceExtend.ExtendObjects)
            {
                if (Service.ServiceExtend.ExtendRequest == ExtendRequestType.CreateType)
                {
                    ServiceObject soNewObject = new ServiceObject();
                    // BuildServiceObject fills soNewObject from the extend object and returns the
                    // flag passed as "authenticate" to CreateObject. If the helper marked the
                    // package failed, Extend returns and any remaining extend objects are not
                    // processed.
                    bool authenticate = SmartBoxServiceHelper.BuildServiceObject(serviceObject, ref soNewObject, "CreateObject", mappings, new ServicePackageProxy(ServicePackage), Service.ServiceExtend.ExtendRequest);
                    if (!ServicePackage.IsSuccessful)
                    {
                        return;
                    }
                    // Set guid
                    Guid g = Guid.NewGuid();
                    // The new GUID is stored before serialization, so it is part of the XML handed
                    // to the store.
                    soNewObject.MetaData.ServiceProperties.Add("guid", g);

                    // The store receives both the object and its serialized document.
                    XmlDocument doc = SmartBoxServiceHelper.SerializeObject(typeof(ServiceObject), soNewObject);

                    // Save to Database
                    store.CreateObject(soNewObject, doc, 1, 1, authenticate, userName);
                    
                }
                else if (Service.ServiceExtend.ExtendRequest == ExtendRequestType.UpdateType)
                {
                    // A new helper instance performs the whole update with the same mappings,
                    // store and user name.
                    new SmartBoxExtendServiceHelper().Update(serviceObject, mappings, store, userName, new ServicePackageProxy(ServicePackage), null);
                }
                else if (Service.ServiceExtend.ExtendRequest == ExtendRequestType.DeleteType)
                {
                    // Deletion uses only the object's name and the user name.
                    store.DeleteObject(serviceObject.Name, userName);
                }
            }
		}

		/// <summary>
		/// The host invokes this method to execute the CRUD when a Metadata instance is required to be created or modified
		/// </summary>
		public override void Execute()
		{
            #region Security

            // Find username
            string userName = "";
            try
            {
                // As in Extend, a failure to read the user name marks the package failed but does
                // not stop execution.
                userName = Service.ServiceConfiguration.ServiceAuthentication.UserName;
            }
            catch
            {
                ServicePackage.IsSuccessful = false;
            }

            #endregion Security
            
            // Execute Methods

            foreach (ServiceObject serviceObject in Service.ServiceObjects)
            {
                try
                {
                    // Properties are formatted before any value or value behaviour is inspected
                    // below.
                    serviceObject.Properties.FormatProperties();

                    foreach (Property p in serviceObject.Properties)
                    {
                        // Autonumber and GUID-autonumber properties never keep a Remove, Reset or
                        // Replace behaviour. Their value is nulled and the behaviour reset to
                        // None, so the sorting below treats them as plain inputs without a value.
                        if (p.SoType == SoType.Autonumber || p.SoType == SoType.AutonumberGuid)
                        {
                            switch (p.ValueBehaviour)
                            {
                                case ValueBehaviour.None: break;
                                case ValueBehaviour.Remove:
                                case ValueBehaviour.Reset:
                                case ValueBehaviour.Replace:
                                    // make null
                                    p.Value = null;
                                    // make input value
                                    p.ValueBehaviour = ValueBehaviour.None;
                                    break;
                            }
                        }
                    }

                    #region get config
                    // Connection string to database
                    string connectionString = (string)Service.ServiceConfiguration["sqlconnection"];

                    // Read for each service object. Boolean.Parse throws on values other than true
                    // or false, and the catch below reports that as an ordinary error for this
                    // object.
                    bool differentSQLServer = false;
                    if (Service.ServiceConfiguration.Contains("differentSQLServer"))
                    {
                        differentSQLServer = Boolean.Parse(Service.ServiceConfiguration["differentSQLServer"].ToString());
                    }

                    #endregion get config

                    #region Check Others

                    // The security object is recognized through Equals. SmartBoxDataSecurity
                    // handles it entirely, and continue skips the generic store logic.
                    SmartBoxDataSecurity securityCheck = new SmartBoxDataSecurity();
                    if (securityCheck.Equals(serviceObject))
                    {
                        securityCheck.Execute(serviceObject, connectionString, ServicePackage, differentSQLServer);
                        continue;
                    }

                    #endregion Check Others

                    // Execute always builds its mappings for DatabaseType.Sql, whatever
                    // "databasetype" is set to.
                    int c = 100;
                    int d = 2;
                    int precision = 0;
                    int.TryParse((string)Service.ServiceConfiguration["timeprecision"], out precision);

                    // One instance store is built per service object. It receives the names of the
                    // object's autonumber and auto-GUID properties from the object's metadata.
                    ServiceObjectInstanceStore store = new ServiceObjectInstanceStore(connectionString, serviceObject.Name, (string)serviceObject.MetaData.ServiceProperties["autonumberprop"], (string)serviceObject.MetaData.ServiceProperties["autoguidprop"], userName, SBMappings.GetMappings(DatabaseType.Sql, c, d, precision), differentSQLServer);
                    store.ServicePackage = ServicePackage;

                    store.ThrowLoadError = Boolean.Parse(Service.ServiceConfiguration["throwErrorNothingLoaded"].ToString());
                    bool throwCreateError = false;
                    if(Service.ServiceConfiguration.Contains("throwErrorNothingCreated"))
                    {
                        throwCreateError = Boolean.Parse(Service.ServiceConfiguration["throwErrorNothingCreated"].ToString());
                    }
                    store.ThrowCreateError = throwCreateError;

                    #region methods
                    // Properties are sorted again for each method, because the Remove and Reset
                    // handling below depends on the method type.
                    foreach (Method method in serviceObject.Methods)
                    {

                        #region sorting properties

                        // uniqueProperties holds id properties with values. propertiesToSave holds
                        // other properties with values, plus cleared Replace properties.
                        // autoProperties holds autonumber properties with values. deleteProperties
                        // holds Remove properties and other cleared ones. allProperties holds
                        // every property that is not skipped.
                        List<Property> uniqueProperties = new List<Property>();
                        List<Property> propertiesToSave = new List<Property>();
                        List<Property> autoProperties = new List<Property>();
                        List<Property> deleteProperties = new List<Property>();
                        List<Property> allProperties = new List<Property>();


                        bool hasAValueProperty = false;

                        // Sort in properties from those to save, id properties, and autonumber.
                        foreach (Property ssop in serviceObject.Properties)
                        {
                            // Remove nulls the value and queues the property for deletion. Reset
                            // sets the value to an empty string. Outside read and list, both skip
                            // the rest of the loop, so the property also stays out of
                            // allProperties.
                            switch (ssop.ValueBehaviour)
                            {
                                case ValueBehaviour.None:
                                    break;

                                case ValueBehaviour.Remove:
                                    if (!deleteProperties.Contains(ssop))
                                    {
                                        deleteProperties.Add(ssop);
                                    }
                                    ssop.Value = null;
                                    if (method.Type != MethodType.read && method.Type != MethodType.list)
                                    {
                                        continue;
                                    }
                                    break;

                                case ValueBehaviour.Replace:
                                    // Replace writes the literal text "EMPTY", which counts as a
                                    // value in the test below.
                                    ssop.Value = "EMPTY";
                                    break;

                                case ValueBehaviour.Reset:
                                    ssop.Value = string.Empty;
                                    if (method.Type != MethodType.read && method.Type != MethodType.list)
                                    {
                                        continue;
                                    }
                                    break;
                            }

                            // && binds tighter than ||, so the test means "has a non-empty value,
                            // or is marked clear". A property whose value is "" and IsClear is
                            // false is not sorted, but it is still added to allProperties.
                            if (ssop.Value != null && !string.IsNullOrEmpty(ssop.Value.ToString()) ||
                                ssop.IsClear)
                            {
                                hasAValueProperty = true;
                                if (!ssop.IsClear)
                                {
                                    // A type failure returns from Execute at once, so later
                                    // methods and later service objects are not processed.
                                    CheckType(ssop);

                                    if (!ServicePackage.IsSuccessful)
                                    {
                                        return;
                                    }

                                    // uniqueid and the save list are mutually exclusive, but
                                    // autonumber is tested separately. An autonumber property that
                                    // is also a uniqueid ends up in both uniqueProperties and
                                    // autoProperties.
                                    if ((bool) ssop.MetaData.ServiceProperties["uniqueid"])
                                    {
                                        uniqueProperties.Add(ssop);
                                    }
                                    else 
                                    {
                                        propertiesToSave.Add(ssop);
                                    }

                                    if ((bool)ssop.MetaData.ServiceProperties["autonumber"])
                                    {
                                        autoProperties.Add(ssop);
                                    }
                                }
                                else
                                {
                                    // Cleared properties with Replace behaviour are saved, and
                                    // other cleared ones are deleted. The Contains checks stop a
                                    // Remove property from being queued twice.
                                    if (ssop.ValueBehaviour == ValueBehaviour.Replace)
                                    {
                                        if (!propertiesToSave.Contains(ssop))
                                        {
                                            propertiesToSave.Add(ssop);
                                        }
                                    }
                                    else if (!deleteProperties.Contains(ssop))
                                    {
                                        deleteProperties.Add(ssop);
                                    }
                                }
                            }

                            allProperties.Add(ssop);
                        }

                        #endregion
                        #region methods check
                        // Id checks apply only to non-list calls without bulk input.
                        if (method.Name != "GetList" &&
                            ServicePackage.BulkInputTable == null)
                        {
                            // Every method except Create and Save needs at least one property with
                            // a value or a clear flag.
                            if (!hasAValueProperty && method.Name != "Create" && method.Name != "Save")
                            {
                                ServicePackage.IsSuccessful = false;
                                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage(method.Name, "NoValueProperties"), MessageSeverity.Error);
                                return;
                            }
                            
                            // Add autonumber and autoguid
                            if (!string.IsNullOrEmpty((string)serviceObject.MetaData.ServiceProperties["autonumberprop"]))
                            {
                                Property prop = serviceObject.Properties[(string)serviceObject.MetaData.ServiceProperties["autonumberprop"]];
                                if (!autoProperties.Contains(prop) && !(method.Name == "Load") && !(method.Name == "Delete"))
                                {
                                    // add to autonumber
                                    autoProperties.Add(prop);
                                }
                            }

                            // "autoguidprop" is checked with Contains first, since objects may
                            // lack the entry. "autonumberprop" is read without that check.
                            if (serviceObject.MetaData.ServiceProperties.Contains("autoguidprop") && !string.IsNullOrEmpty((string)serviceObject.MetaData.ServiceProperties["autoguidprop"]))
                            {
                                Property prop2 = serviceObject.Properties[(string)serviceObject.MetaData.ServiceProperties["autoguidprop"]];
                                if (!autoProperties.Contains(prop2) && !(method.Name == "Load") && !(method.Name == "Delete"))
                                {
                                    // add to autonumber
                                    autoProperties.Add(prop2);
                                }
                            }

                            // At least one id is needed. For example, a Delete that supplies only
                            // non-id values on an object with no auto key fails with
                            // "NoIdProperties".
                            if (autoProperties.Count == 0 && uniqueProperties.Count == 0)
                            {
                                ServicePackage.IsSuccessful = false;
                                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage(method.Name, "NoIdProperties"), MessageSeverity.Error);

                                return;
                            }
                            // "noofuniqueproperties" must be a boxed int. Suppose it is 3. With no
                            // auto key, 2 supplied ids fail with arguments {"2","3"}. With one
                            // auto key, 2 ids pass but 1 fails. With two auto keys, neither check
                            // applies.
                            if (uniqueProperties.Count < (int)serviceObject.MetaData.ServiceProperties["noofuniqueproperties"] && autoProperties.Count == 0)
                            {
                                string[] property = { uniqueProperties.Count.ToString(), serviceObject.MetaData.ServiceProperties["noofuniqueproperties"].ToString() };

                                ServicePackage.IsSuccessful = false;
                                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage(method.Name, "TooFewIdProperties", property), MessageSeverity.Error);

                                return;
                            }
                            if (uniqueProperties.Count < ((int)serviceObject.MetaData.ServiceProperties["noofuniqueproperties"] - 1) && autoProperties.Count == 1)
                            {
                                string[] property = { uniqueProperties.Count.ToString(), serviceObject.MetaData.ServiceProperties["noofuniqueproperties"].ToString() };

                                ServicePackage.IsSuccessful = false;
                                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage(method.Name, "TooFewIdProperties", property), MessageSeverity.Error);

                                return;
                            }
                        }
                        #endregion methods check
                        DataTable result = new DataTable();
                        result.TableName = serviceObject.Name; // change name of table to service object name so that it takes the filter
                        string methodFilter = "";
                        // The filter text goes to ExecuteMethod only for this call and is then
                        // cleared on the method object.
                        if (method.Filter != null)
                        {
                            methodFilter = method.Filter.ToString();
                        }
                        // ExecuteMethod may replace the result table through the ref parameter;
                        // GetList assigns it through an out parameter.
                        ExecuteMethod(store, method.Name, allProperties, uniqueProperties, autoProperties, propertiesToSave, deleteProperties, ref result, methodFilter);
                        method.Filter = null;
                        // send some result
                        if (result != null && result.Rows.Count == 0)
                        {
                            if (method.Type == MethodType.list)
                            {
                                Service.ServiceObjects[0].Properties.InitResultTable();
                            }
                            else
                            {
                                ServicePackage.ResultTable = result;
                            }
                        }
                        else
                        {
                            ServicePackage.ResultTable = result;
                        }
                        // Success is reset to true only when no messages exist at all, so any
                        // earlier message keeps the flag as the failing step left it.
                        if (ServicePackage.ServiceMessages.Count == 0)
                        {
                            ServicePackage.IsSuccessful = true;
                        }
                    }
                    #endregion methods
                }
                catch (Exception ex)
                {
                    // Duplicate-key errors are turned into "DuplicateUniqueValue" by cutting the
                    // property name out of the index name. For example, for object "Person" and a
                    // message ending "index 'IX_SmartBoxData_Person_Email'.", the text between the
                    // prefix and the last quote is "Email". If the prefix is absent, IndexOf gives
                    // -1, and the length and bounds checks decide.
                    string duplicateErrorString = String.Format("'IX_SmartBoxData_{0}_", serviceObject.Name);
                    int duplicateIndex = ex.Message.IndexOf(duplicateErrorString) + duplicateErrorString.Length;
                    int length = ex.Message.LastIndexOf('\'') - duplicateIndex;
                    if (ex.Message.StartsWith("Cannot insert duplicate key row in object") && length > 0 && duplicateIndex + length < ex.Message.Length)
                    {
                        ServicePackage.IsSuccessful = false;
                        var props = new string[2];
                        // The name is located again, trying the "Index_<object>_" prefix first and
                        // falling back to the same "IX_SmartBoxData_<object>_" prefix used above.
                        duplicateErrorString = String.Format("'Index_{0}_", serviceObject.Name);
                        var index1 = ex.Message.IndexOf(duplicateErrorString);
                        if (index1 == -1)
                        {
                            duplicateErrorString = String.Format("'IX_{0}_{1}_", "SmartBoxData", serviceObject.Name);
                            index1 = ex.Message.IndexOf(duplicateErrorString);
                        }

                        duplicateIndex = index1 + duplicateErrorString.Length;
                        var index2 = ex.Message.LastIndexOf("'");
                        var propertyName = ex.Message.Substring(duplicateIndex, index2 - duplicateIndex);
                        // A matching property supplies its current value and display name for the
                        // message. Otherwise the raw index suffix is shown with an empty value.
                        if (serviceObject.Properties.Contains(propertyName))
                        {
                            var srvObjectProperty = serviceObject.Properties[propertyName];
                            props[0] = srvObjectProperty.Value.ToString();
                            props[1] = srvObjectProperty.MetaData.DisplayName;
                        }
                        else
                        {
                            props[0] = string.Empty;
                            props[1] = propertyName;
                        }
                        ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage(string.Empty, "DuplicateUniqueValue", props), MessageSeverity.Error);
                    }
                    else
                    {
                        ServicePackage.IsSuccessful = false;
                        // Any other exception is reported with its message and full text, and the
                        // loop moves on to the next service object.
                        ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.ToString());
                    }
                }
            }
		}

		#endregion methods
		#region helpers
		/// <summary>
		/// Validates one value before it is stored. The value must convert to the .NET type named
		/// in property.Type, and text-like values must fit "maxsize". Encrypted numbers go on to
		/// CheckDecimalPrecision. Any exception, including one from that call, becomes an
		/// "IncorrectType" message.
		/// </summary>
		private void CheckType(Property property)
		{
			try
			{
				// check if the value is of the correct type
				if (!string.IsNullOrEmpty(property.Type))
				{
					// Type.GetType returns null for a name it cannot resolve, and
					// Convert.ChangeType then throws for the null target type, which the catch
					// reports as "IncorrectType". TimeSpan values are checked with DateTime.Parse
					// instead.
					Type propType = Type.GetType(property.Type);
					if (propType == typeof(TimeSpan) && property.Value != null)
					{
						DateTime.Parse(property.Value.ToString());
					}
					else 
                        Convert.ChangeType(property.Value, propType);
				}

                // Length limits apply to Text, Memo and Guid only. For example, with maxsize "50"
                // a 60-character Text value gives "TooLongText" with {display name, "50", "Text"}.
                if (property.SoType == SoType.Text || property.SoType == SoType.Memo || property.SoType == SoType.Guid)
                {
                    // Size check
                    if (property.MetaData.ServiceProperties["maxsize"] != null)
                    {
                        // Try to get maxsize as integer
                        int maxSize = -1;
                        int.TryParse(property.MetaData.ServiceProperties["maxsize"].ToString(), out maxSize);
                        if (maxSize > -1 && property.Value.ToString().Length > maxSize)
                        {
                            string[] values = { property.MetaData.DisplayName, maxSize.ToString(), property.SoType.ToString() };

                            ServicePackage.IsSuccessful = false;
                            ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "TooLongText", values), MessageSeverity.Error);
                        }
                    }
                }
                CheckDecimalPrecision(property);
			}
			catch
			{
				// The failure message includes the offending value as text, together with the
				// display name and SoType.
				string[] values = { property.MetaData.DisplayName, property.Value.ToString(), property.SoType.ToString() };
																					  
				ServicePackage.IsSuccessful = false;
				ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "IncorrectType", values), MessageSeverity.Error);
			}
		}

        /// <summary>
        /// Applies only to Number properties whose "encrypted" entry parses as true; zero values
        /// skip the checks. Convert.ToDecimal throws for non-numeric values, and the catch in
        /// CheckType reports that. Each check records a single error and returns.
        /// </summary>
        private void CheckDecimalPrecision(Property property)
        {
            object encrypted = property?.MetaData.ServiceProperties["encrypted"];
            if (property != null && property.SoType == SoType.Number && encrypted != null)
            {
                bool isEncrypted = Boolean.Parse(encrypted?.ToString());
                if (isEncrypted)
                {
                    object decimalPlaces = property.MetaData.ServiceProperties["decimalplaces"];
                    decimal decValue = Convert.ToDecimal(property.Value);
                    if(decimalPlaces != null && decValue != 0)
                    {
                        int decimals = int.Parse(decimalPlaces.ToString());
                        // SqlDecimal exposes the value's digit count as Precision and its decimal
                        // digits as Scale. With 2 decimal places, 123.456 has precision 6 and
                        // scale 3. It fits 16 whole digits but fails on scale 3 > 2 with
                        // "TooLargeDecimalPlaces". With 4 places, 123456789012345.5 has 15 whole
                        // digits, more than 14, and gives "TooManyWholeDigits".
                        SqlDecimal sqlDecimalValue = new SqlDecimal(decValue);
                        int wholeDigits = sqlDecimalValue.Precision - sqlDecimalValue.Scale;
                        int maxWholeDigits = (EncryptedDecimalMaxWholeDigits - decimals);
                        if(sqlDecimalValue.Precision > DecimalMaxPrecision)
                        {
                            string[] values = { property.MetaData.DisplayName, property.SoType.ToString(), DecimalMaxPrecision.ToString() };

                            ServicePackage.IsSuccessful = false;
                            ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "TooLargeDecimalValue", values), MessageSeverity.Error);
                            return;
                        }
                        else if (wholeDigits > maxWholeDigits)
                        {
                            string[] values = { property.MetaData.DisplayName, property.SoType.ToString(), maxWholeDigits.ToString() };

                            ServicePackage.IsSuccessful = false;
                            ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "TooManyWholeDigits", values), MessageSeverity.Error);
                            return;
                        }
                        else if (sqlDecimalValue.Scale > decimals)
                        {
                            string[] values = { property.MetaData.DisplayName, decimals.ToString(), property.SoType.ToString() };

                            ServicePackage.IsSuccessful = false;
                            ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("", "TooLargeDecimalPlaces", values), MessageSeverity.Error);
                            return;
                        }
                    }
                }
            }
            
        }

		/// <summary>
		/// Builds one definition-level method and sets which extend types it accepts, returns and
		/// requires. Create and update take Guid, Text, Image and Number, return Text and Number,
		/// and require Guid. Read takes Guid and Text, returns all four types, and requires Guid
		/// and Text. List takes and returns all four and requires nothing. Delete takes and
		/// requires Guid and Text. Other method types get only a name and metadata.
		/// </summary>
		private ExtendMethod BuildExtendMethod(string methodName, string displayName, string description, MethodType methodType)
		{

			ExtendMethod method = new ExtendMethod();
			method.Name = methodName;
			method.MetaData.DisplayName = displayName;
			method.MetaData.Description = description;
			method.Type = methodType;

			switch (methodType)
			{
				case MethodType.create:
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Image);
                    method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Number);
					// return
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Text);
                    method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Number);
					// validation
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Guid);
					break;

				case MethodType.read:
					// input
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Text);
					// return
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Image);
                    method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Number);
					// validation
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Text);
					break;
			
				case MethodType.update:
					// input	
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Image);
                    method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Number);
					// return
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Text);
                    method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Number);
					// validation
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Guid);
					break;

				case MethodType.list:
					// input
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Image);
                    method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Number);
					// return
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Image);
                    method.ExtendReturnProperties.ExtendTypes.Add(ExtendType.Number);
					break;

				case MethodType.delete:
					// input
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendInputProperties.ExtendTypes.Add(ExtendType.Text);
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Guid);
					method.ExtendValidation.ExtendRequiredProperties.ExtendTypes.Add(ExtendType.Text);
					break;
			}

			return method;
		}

        /// <summary>
        /// Derives four flags from autoProperties and dispatches by method name to the instance
        /// store. otherProperties is the save list built in Execute, and result may be replaced by
        /// the store.
        /// </summary>
        private void ExecuteMethod(ServiceObjectInstanceStore store, string methodName, List<Property> allProperties, List<Property> uniqueProperties ,List<Property> autoProperties, List<Property> otherProperties, List<Property> deleteProperties, ref DataTable result, string methodFilter)
        {
            #region auto property checkup

            bool autoExists = false;
            bool autoGuidExists = false;
            bool autoValueExists = false;
            bool autoGuidValuesExist = false;

            // If several properties of one kind exist, the last one sets the value flag. For
            // example, on Create the auto property added with a null value gives autoExists true
            // and autoValueExists false.
            foreach (Property ssop in autoProperties)
            {
                if (ssop.SoType == SoType.Autonumber)
                {
                    autoExists = true;
                    if (ssop.Value == null)
                    {
                        autoValueExists = false;
                    }
                    else
                    {
                        autoValueExists = true;
                    }
                }
                else if (ssop.SoType == SoType.AutonumberGuid)
                {
                    autoGuidExists = true;
                    if (ssop.Value == null)
                    {
                        autoGuidValuesExist = false;
                    }
                    else
                    {
                        autoGuidValuesExist = true;
                    }
                }
            }

            #endregion auto property checkup

            switch (methodName)
            {
                #region read
                // Load reads by the supplied id values, and allProperties defines what is
                // returned.
                case "Load":
                    store.Read(uniqueProperties, allProperties, ref result);
                    break;
                #endregion read

                #region create
                case "Create":
                    // Create with nothing to save and no bulk input fails only when
                    // ThrowCreateError is set. Otherwise it runs provided no earlier step has
                    // marked the package failed.
                    if (otherProperties.Count == 0 && deleteProperties.Count == 0 && uniqueProperties.Count == 0 && !ServicePackage.HasBulkInputTable && store.ThrowCreateError)
                    {
                        ServicePackage.IsSuccessful = false;
                        ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("Create", "NoValueProperties"), MessageSeverity.Error);
                    }
                    else if (ServicePackage.IsSuccessful)
                        store.Create(uniqueProperties, allProperties, autoExists, autoValueExists, autoGuidExists, autoGuidValuesExist, ref result);
                    break;
                #endregion create

                #region update
                case "Save":
                    // Save updates when every present auto key has a value, when there are no auto
                    // keys, or when both kinds exist and at least one has a value. Otherwise it
                    // creates. For example, a single autonumber key with a null value matches no
                    // clause, so Save inserts a new row.
                    if ((autoExists && autoValueExists && !autoGuidExists) ||
                        (autoGuidExists && autoGuidValuesExist && !autoExists) ||
                        (!autoGuidExists && !autoExists) ||
                        (autoExists && autoGuidExists && (autoValueExists || autoGuidValuesExist)))
                    {
                        // An update with nothing to change records an error only when
                        // ThrowCreateError is set. Otherwise it does nothing and leaves the
                        // package state as it was.
                        if (otherProperties.Count == 0 && deleteProperties.Count == 0 && uniqueProperties.Count == 0)
                        {
                            if(store.ThrowCreateError)
                            {
                                ServicePackage.IsSuccessful = false;
                                ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("Save", "NoValueProperties"), MessageSeverity.Error);                                
                            }
                        }
                        else store.Update(uniqueProperties, otherProperties, deleteProperties, autoExists, autoValueExists, autoGuidExists, autoGuidValuesExist, ref result);
                    }
                    else
                    {
                        if (otherProperties.Count == 0 && deleteProperties.Count == 0 && uniqueProperties.Count == 0 && store.ThrowCreateError)
                        {
                            ServicePackage.IsSuccessful = false;
                            ServicePackage.ServiceMessages.Add(SmartBoxServiceHelper.GetErrorMessage("Create", "NoValueProperties"), MessageSeverity.Error);                         
                        }
                        store.Create(uniqueProperties, allProperties, autoExists, autoValueExists, autoGuidExists, autoGuidValuesExist, ref result);
                    }
                    break;
                #endregion update

                #region delete
                case "Delete":
                    // Delete is keyed only by the id properties that have values.
                    store.Delete(uniqueProperties);
                    break;
                #endregion delete

                #region getlist
                case "GetList":
                    SqlExecute expQuery;
                    // GetList returns the data through an out parameter and also yields a query
                    // object. Both the returned flag and the query are stored in IsSqlExecute and
                    // SqlQueryExecute.
                    IsSqlExecute = store.GetList(methodFilter, allProperties, out result, out expQuery);
                    SqlQueryExecute = expQuery;
                    break;
                    #endregion getlist
            }
        }

		/// <summary>
		/// Creates an XmlSerializer for the requested type and reads one object from the reader.
		/// Serializer errors propagate to the caller.
		/// </summary>
		private object DeSerializeObject(Type objectType, XmlReader reader)
		{
			XmlSerializer ser = new XmlSerializer(objectType);
			return ser.Deserialize(reader);
		}
		#endregion helpers
	}
}
