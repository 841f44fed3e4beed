/*
 * Answers catalogue questions about service types, service instances, SmartObjects, their methods
 * and their properties, and returns each answer as a DataTable named resultTable. Most Execute
 * methods read inputs from the ServiceObject's Properties, open a connection with the stored
 * connection string inside a using block and parse the XML the server returns. Several of them
 * then return a copy sorted through a DataView. Method and property listings can instead come from
 * definition XML passed in by the caller. The service-folder listing shares _dt, _addedCategories,
 * _excludeSmartObjects and _serviceObjectSmartObjects with its recursive helpers, so it must
 * create _dt and reset _addedCategories before they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using System.Data;
using System.Xml.Linq;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Management.BaseClasses;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Authoring;

using ServiceInstance = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using DefaultMethod = SourceCode.SmartObjects.Client.DefaultMethod;


namespace SourceCode.SmartObjects.Services.SmartObjectServiceFunctions.Execution
{
    /// <summary>
    /// Each instance keeps one connection string plus working state for the service-folder listing.
    /// _excludeSmartObjects is never cleared in this class, so SmartObject names recorded during
    /// one folder listing are also skipped by later listings made through the same instance.
    /// </summary>
    public class SmartObjectServiceFunctions 
    {
        /// <summary>
        /// Passed unchanged to Connection.Open by every method that talks to the server. Nothing is
        /// opened until an Execute method runs.
        /// </summary>
        string _connectionString = null;
        /// <summary>
        /// Result table of ExecuteGetSmartObjectsForServiceFolders. That method creates it, and the
        /// helpers getServiceObjectsInFolder, getRootSmartObjects and getXPathToRoot append rows to
        /// it. At the end it is replaced by a sorted copy, so the helpers must not run before it
        /// exists.
        /// </summary>
        DataTable _dt = null;
        /// <summary>
        /// Names of SmartObjects already written as rows by getServiceObjectsInFolder. Both that
        /// method and getRootSmartObjects skip any name found here, which limits a SmartObject
        /// reached from several folders to a single row.
        /// </summary>
        List<string> _excludeSmartObjects = new List<string>();
        /// <summary>
        /// Scratch list of SmartObject definitions matched for one folder.
        /// getServiceObjectsInFolder builds a new list per folder and sets it to null afterwards,
        /// and the finally block of the folder listing nulls it as well.
        /// </summary>
        private List<SmartObjectDefinition> _serviceObjectSmartObjects = new List<SmartObjectDefinition>();
        /// <summary>
        /// Folder paths for which a breadcrumb row has been added.
        /// ExecuteGetSmartObjectsForServiceFolders replaces it with an empty list on every call and
        /// getXPathToRoot adds to it. getServiceObjectsInFolder only reads it, to avoid a second
        /// category row for the same path.
        /// </summary>
        private List<string> _addedCategories = null;

        /// <summary>
        /// Only stores the connection string; each Execute method creates and opens its own
        /// connection with it.
        /// </summary>
        public SmartObjectServiceFunctions(string connectionString)
        {
            this._connectionString = connectionString;

        }

        #region Execution Functions

        /// <summary>
        /// Lists service instances of the service type named by the ServiceTypeName property. It
        /// reads the server's full list of service types. For every type whose name attribute
        /// equals that value exactly, it asks for the compact instance list by the type's guid and
        /// adds one row per instance. When no type matches, the table comes back empty but keeps
        /// its three columns.
        /// </summary>
        public DataTable ExecuteGetServiceInstances(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            // ToString is called on the raw value, so a missing (null) ServiceTypeName throws
            // NullReferenceException before any server call.
            string serviceTypeName = serviceObject.Properties["ServiceTypeName"].Value.ToString();
                        
            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("ServiceInstanceGuid", typeof(System.Guid));
            returnTable.Columns.Add("ServiceInstanceSystemName", typeof(System.String));
            returnTable.Columns.Add("ServiceInstanceName", typeof(System.String));

            returnTable.AcceptChanges();

            // Access the Object Model
            ServiceManagementServer smartObjectServer = new ServiceManagementServer();

            // The connection created here is disposed when the using block ends. Open must run
            // inside it before any query on the server object.
            using (smartObjectServer.CreateConnection())
            {
                smartObjectServer.Connection.Open(_connectionString);
                
                XElement serviceTypes = null;

                // GetServiceTypes returns the list as XML text; only direct children of its root
                // element are examined.
                serviceTypes = XElement.Parse(smartObjectServer.GetServiceTypes());

                foreach (XElement serviceType in serviceTypes.Elements())
                {
                    // Every service type element must carry a name attribute, or .Value throws.
                    // String.Equals here is ordinal and case-sensitive, so 'mytype' does not match
                    // 'MyType'.
                    if (serviceType.Attribute("name").Value.Equals(serviceTypeName))
                    {
                        // The guid attribute must be a well-formed GUID; otherwise the Guid
                        // constructor throws FormatException.
                        Guid serviceTypeGuid = new Guid(serviceType.Attribute("guid").Value);

                        XElement serviceInstances = null;
                        string serviceInstancesXml = smartObjectServer.GetServiceInstancesCompact(serviceTypeGuid);

                        // A null or empty answer is skipped, since XElement.Parse would throw on
                        // it; that type then adds no rows.
                        if (!String.IsNullOrEmpty(serviceInstancesXml))
                        {
                            serviceInstances = XElement.Parse(serviceInstancesXml);

                            foreach (XElement serviceInstance in serviceInstances.Elements())
                            {
                                DataRow row = returnTable.NewRow();

                                // guid is required on each instance element, while name falls back
                                // to an empty string on the next line.
                                row["ServiceInstanceGuid"] = serviceInstance.Attribute("guid").Value;
                                row["ServiceInstanceSystemName"] = serviceInstance.Attribute("name") == null ? "" : serviceInstance.Attribute("name").Value;
                                // displayname under metadata/display is required here. When it is
                                // missing, XPathSelectElement returns null and .Value throws,
                                // which aborts the whole listing.
                                row["ServiceInstanceName"] = serviceInstance.XPathSelectElement("metadata/display/displayname").Value;

                                returnTable.Rows.Add(row);

                            }// end foreach (XElement serviceInstance in serviceInstances.Elements())
                        } // end if (!String.IsNullOrEmpty(serviceInstancesXml)) 
                     }// end if (serviceType.Attribute("name").Value.Equals(serviceTypeName))
                }// end foreach (XElement serviceType in serviceTypes.Elements())

                // DataView.ToTable builds a new table with the rows in view order, so the returned
                // table is a sorted copy. For example, instances shown as Beta and Alpha come back
                // as Alpha, Beta.
                DataView dataView = returnTable.DefaultView;
                dataView.Sort = "[ServiceInstanceName] ASC";
                returnTable = dataView.ToTable();
            }

            return returnTable;
        }

        /// <summary>
        /// Returns at most one row describing the service instance whose guid is given in
        /// ServiceInstanceGuid, taken from the server's compact instance XML. Unlike
        /// ExecuteGetServiceInstances, every field here tolerates a missing attribute or element
        /// and is then written as an empty string.
        /// </summary>
        internal DataTable ExecuteGetServiceInstance(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            // ServiceInstanceGuid must be present and parse as a GUID, otherwise this line throws
            // before the server is contacted.
            Guid serviceInstanceGuid = new Guid(serviceObject.Properties["ServiceInstanceGuid"].Value.ToString());

            string serviceObjectName = "";
            if (serviceObject.Properties["ServiceObjectName"].Value != null)
            {
                serviceObjectName = serviceObject.Properties["ServiceObjectName"].Value.ToString();
            }

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("ServiceInstanceGuid", typeof(System.Guid));
           
            returnTable.Columns.Add("ServiceInstanceName", typeof(System.String));
            returnTable.Columns.Add("ServiceInstanceDisplayName", typeof(System.String));
            returnTable.Columns.Add("ServiceInstanceDescription", typeof(System.String));
            returnTable.Columns.Add("ServiceTypeName", typeof(System.String));


            returnTable.AcceptChanges();
            
            // Access the Object Model
            ServiceManagementServer smartObjectServer = new ServiceManagementServer();
            using (smartObjectServer.CreateConnection())
            {
                smartObjectServer.Connection.Open(_connectionString);

                XElement serviceInstance = null;

                serviceInstance = XElement.Parse(smartObjectServer.GetServiceInstanceCompact(serviceInstanceGuid));

                if (serviceInstance != null)
                {
                    DataRow row = returnTable.NewRow();

                    // The guid column is filled from the input value, not from the returned XML.
                    row["ServiceInstanceGuid"] = serviceInstanceGuid;
                    row["ServiceInstanceName"] = serviceInstance.Attribute("name") == null ? "" : serviceInstance.Attribute("name").Value;
                    row["ServiceInstanceDisplayName"] = serviceInstance.XPathSelectElement("metadata/display/displayname") == null ? "" : serviceInstance.XPathSelectElement("metadata/display/displayname").Value;
                    row["ServiceInstanceDescription"] = serviceInstance.XPathSelectElement("metadata/display/description") == null ? "" : serviceInstance.XPathSelectElement("metadata/display/description").Value;
                    // ServiceTypeName comes from the instance element's type attribute.
                    row["ServiceTypeName"] = serviceInstance.Attribute("type") == null ? "" : serviceInstance.Attribute("type").Value;

                    returnTable.Rows.Add(row);

                }// end if (serviceInstance != null)

                // Sorting a table of at most one row leaves its order unchanged; the step still
                // yields a new copy of the table.
                DataView dataView = returnTable.DefaultView;
                dataView.Sort = "[ServiceInstanceName] ASC";
                returnTable = dataView.ToTable();
            }

            return returnTable;
        }

        /// <summary>
        /// Lists the SmartObjects the server reports for one service instance. When
        /// ServiceObjectName is given, it fetches each SmartObject's definition, one server call
        /// per SmartObject. It keeps only those whose first referenced service object has that
        /// type; otherwise every SmartObject is listed. Rows are sorted by display name.
        /// </summary>
        internal DataTable ExecuteGetSmartObjects(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            Guid serviceInstanceGuid = new Guid(serviceObject.Properties["ServiceInstanceGuid"].Value.ToString());
            // A null ServiceObjectName becomes an empty string, which switches the filter off
            // below.
            string serviceObjectName = serviceObject.Properties["ServiceObjectName"].Value == null ? "" : serviceObject.Properties["ServiceObjectName"].Value.ToString();
            
            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("SmartObjectGuid", typeof(System.Guid));
            returnTable.Columns.Add("SmartObjectName", typeof(System.String));
            returnTable.Columns.Add("SmartObjectDisplayName", typeof(System.String));
            returnTable.Columns.Add("SmartObjectDescription", typeof(System.String));

            returnTable.AcceptChanges();

            // Access the Object Model
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectServer;
            smartObjectServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            using (smartObjectServer.CreateConnection())
            {
                
                smartObjectServer.Connection.Open(_connectionString);

                SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjectsExplorer = null;
                smartObjectsExplorer = smartObjectServer.GetSmartObjects(serviceInstanceGuid);
                
                foreach (SourceCode.SmartObjects.Management.SmartObjectInfo smartObjectInfo in smartObjectsExplorer.SmartObjects)
                {
                    if (!String.IsNullOrEmpty(serviceObjectName))
                    {
                        // get details of Service Object for SmartObject

                        XElement smartObject = XElement.Parse(smartObjectServer.GetSmartObjectDefinition(smartObjectInfo.Name));


                        // XPathSelectElement returns only the first object element in document
                        // order, so only the service object of the first method that has one is
                        // compared. If no method has such an element, the call returns null and
                        // .Attribute throws. The type comparison is exact and case-sensitive.
                        if (smartObject.XPathSelectElement("methods/method/serviceinstances/serviceinstance/objects/object").Attribute("type").Value.ToString().Equals(serviceObjectName))
                        {
                            DataRow row = returnTable.NewRow();

                            row["SmartObjectGuid"] = smartObjectInfo.Guid;
                            row["SmartObjectName"] = smartObjectInfo.Name;
                            row["SmartObjectDisplayName"] = smartObjectInfo.Metadata.DisplayName;
                            row["SmartObjectDescription"] = smartObjectInfo.Metadata.Description;

                            returnTable.Rows.Add(row);
                        }

                    }// end if (serviceObjectName != null)
                    else
                    {

                        // Without a filter, each SmartObject is added straight from the explorer
                        // with no definition lookup.
                        DataRow row = returnTable.NewRow();

                        row["SmartObjectGuid"] = smartObjectInfo.Guid;
                        row["SmartObjectName"] = smartObjectInfo.Name;
                        row["SmartObjectDisplayName"] = smartObjectInfo.Metadata.DisplayName;
                        row["SmartObjectDescription"] = smartObjectInfo.Metadata.Description;


                        returnTable.Rows.Add(row);
                    }
                }// end foreach (SmartObjectInfo smartObjectInfo in smartObjectsExplorer.SmartObjects)

                DataView dataView = returnTable.DefaultView;
                // Sorted by display name, whereas the service instance listings sort by their name
                // column.
                dataView.Sort = "[SmartObjectDisplayName] ASC";
                returnTable = dataView.ToTable();
            }

            return returnTable;
        }

        /// <summary>
        /// Lists a SmartObject's methods, optionally narrowed by method type and by a wildcard name
        /// pattern. When MethodDefinitionXml is supplied, the work is handed to
        /// ExecuteGetSmartObjectMethodsFromDefinitionXml and no server connection is made;
        /// otherwise the named SmartObject's definition is read from the server. Each row's display
        /// name is the method's own display name or, when MethodMetadata names a service key the
        /// method has, that key's value.
        /// </summary>
        internal DataTable ExecuteGetSmartObjectMethods(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            string helperString = string.Empty;

            // check for method definition xml first
            if (!string.IsNullOrEmpty((serviceObject.Properties["MethodDefinitionXml"].Value == null ? "" : serviceObject.Properties["MethodDefinitionXml"].Value.ToString())))
            {
                returnTable = ExecuteGetSmartObjectMethodsFromDefinitionXml(Service, serviceObject);
                return returnTable;
            }

            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value == null ? "" : serviceObject.Properties["SmartObjectName"].Value.ToString();

            if(String.IsNullOrEmpty(smartObjectName))
            {
                // Without definition XML the SmartObject name is required; an empty or null value
                // ends the call with this exception.
                throw new System.Exception(Resource.error_SpecifySmartObjectName);
            }

            string methodType = serviceObject.Properties["MethodType"].Value == null ? "" : serviceObject.Properties["MethodType"].Value.ToString();
            string filterType = serviceObject.Properties["FilterMethodName"].Value == null ? "" : serviceObject.Properties["FilterMethodName"].Value.ToString();
            string methodName = serviceObject.Properties["MethodMetadata"].Value == null ? "" : serviceObject.Properties["MethodMetadata"].Value.ToString();

            List<string> methodTypes = new List<string>();

            // MethodType may list several types. Commas are checked first, so 'read,list' gives
            // two entries but 'read,list;create' gives 'read' and 'list;create'. Entries are
            // lower-cased but not trimmed, so 'read, list' yields ' list', which matches no method
            // type. An empty value leaves the list empty, and then every type is accepted.
            if (!String.IsNullOrEmpty(methodType))
            {
                methodType = methodType.ToLowerInvariant();
                if (methodType.Contains(","))
                {
                    methodTypes = methodType.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else if (methodType.Contains(";"))
                {
                    methodTypes = methodType.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    methodTypes.Add(methodType);
                }
            }

            // Turns a pattern with '*' at either end into a mode plus a bare string for
            // canAddValue. '*ord*' splits into '', 'ord', '' and becomes Contains 'ord'; '*ord'
            // becomes EndsWith 'ord'; 'Get*' becomes StartsWith 'Get'. A lone '*' becomes Contains
            // '', which every name passes. A pattern without a leading or trailing '*', including
            // an empty one, keeps mode None and filters nothing.
            string methodFilter = "None";
            if (filterType.StartsWith("*") & filterType.EndsWith("*"))
            {
                methodFilter = "Contains";
                filterType = filterType.Split(new char[] { '*' }).ToList()[1];
               
            }
            else if (filterType.StartsWith("*"))
            {
                methodFilter = "EndsWith";
                filterType = filterType.Split(new char[] { '*' }).ToList()[1];
            }
            else if (filterType.EndsWith("*"))
            {
                methodFilter = "StartsWith";
                filterType = filterType.Split(new char[] { '*' }).ToList()[0];
            }

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("MethodName", typeof(System.String));
            returnTable.Columns.Add("MethodDisplayName", typeof(System.String));
            returnTable.Columns.Add("MethodType", typeof(System.String));

            returnTable.AcceptChanges();
            

            // Access the Object Model
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectServer;
            smartObjectServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            
            using (smartObjectServer.CreateConnection())
            {
               
                smartObjectServer.Connection.Open(_connectionString);

                XElement methods = null;

                string name = string.Empty;

                // The definition must have a methods element; if it is missing, Element returns
                // null and the loop below throws.
                methods = XElement.Parse(smartObjectServer.GetSmartObjectDefinition(smartObjectName)).Element("methods");

                foreach (XElement method in methods.Elements())
                {
                    // A row is created for every method but only added to the table when it passes
                    // the filters; rows never added are dropped.
                    DataRow row = returnTable.NewRow();
                    
                    if (methodTypes.Count > 0)
                    {
                        // Each method needs a type attribute in this branch. Both sides are
                        // lower-cased, so a stored type 'Read' matches a requested 'READ', while
                        // the MethodType column keeps the original casing.
                        helperString = method.Attribute("type").Value;
                        
                        if (methodTypes.Contains(helperString.ToLower()))
                        {
                            name = method.Attribute("name").Value;
                                                        
                            if (canAddValue(name, methodFilter , filterType))
                            {
                                row["MethodName"] = name;                                                              
                                
                                // With no MethodMetadata, the display name comes from
                                // metadata/display/displayname. With MethodMetadata 'label', it
                                // comes from the metadata/service/key element whose name attribute
                                // is 'label', if the method has one, and otherwise from the
                                // display name again. The value sits inside single quotes in the
                                // XPath, so a value containing an apostrophe makes the expression
                                // invalid and the call throws.
                                if (String.IsNullOrEmpty(methodName))
                                {
                                    row["MethodDisplayName"] = method.XPathSelectElement("metadata/display/displayname").Value;
                                }  
                                else if (method.XPathSelectElement("metadata/service/key[@name='" + methodName + "']") != null)
                                {
                                    row["MethodDisplayName"] = method.XPathSelectElement("metadata/service/key[@name='" + methodName + "']").Value;
                                }
                                else
                                {
                                    row["MethodDisplayName"] = method.XPathSelectElement("metadata/display/displayname").Value;
                                }
                
                                row["MethodType"] = helperString;

                                returnTable.Rows.Add(row);
                            }
                        }
                    }
                    else
                    {
                        // With no type filter only the name pattern decides; the type attribute is
                        // still required for the MethodType column.
                        name = method.Attribute("name").Value;
                        if (canAddValue(name, methodFilter, filterType))
                        {
                            row["MethodName"] = name;

                            if (String.IsNullOrEmpty(methodName))
                            {
                                row["MethodDisplayName"] = method.XPathSelectElement("metadata/display/displayname").Value;
                            }
                            else if (method.XPathSelectElement("metadata/service/key[@name='" + methodName + "']") != null)
                            {
                                row["MethodDisplayName"] = method.XPathSelectElement("metadata/service/key[@name='" + methodName + "']").Value;
                            }
                            else
                            {
                                row["MethodDisplayName"] = method.XPathSelectElement("metadata/display/displayname").Value;
                            }

                            row["MethodType"] = method.Attribute("type").Value;

                            returnTable.Rows.Add(row);
                        }
                    }
                }// end foreach (XElement method in methods.Elements())

                DataView dataView = returnTable.DefaultView;
                // Sorting is by display name, not by method name.
                dataView.Sort = "[MethodDisplayName] ASC";
                returnTable = dataView.ToTable();
            }

            return returnTable;
        }

        /// <summary>
        /// Lists the input or return properties of one SmartObject method through the client API,
        /// one row per property. IgnoreIfDefaultLoadFound returns an empty table when the
        /// SmartObject has a default Load method. ReturnOnlyKeys returns a single row joining the
        /// key property names. ReturnDefaultLoadProperties lets that key search fall back to the
        /// default Load method.
        /// </summary>
        internal DataTable ExecuteGetSmartObjectMethodProperties(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            bool isReturnProperties = false;
            bool ignoreIfDefaultLoadFound = false;
            bool returnDefaultLoadProperties = false;
            bool returnOnlyKeys = false;
            string defaultLoadMethodName = string.Empty;
            
            // SmartObjectName is required, and a null value throws here. A null MethodName becomes
            // an empty string, which later fails the method lookup.
            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
            string methodName = serviceObject.Properties["MethodName"].Value == null ? "" : serviceObject.Properties["MethodName"].Value.ToString();
            string methodPropertyType = serviceObject.Properties["MethodPropertiesType"].Value == null ? "" : serviceObject.Properties["MethodPropertiesType"].Value.ToString();
            string propertiesToExclude = serviceObject.Properties["MethodPropertiesToExclude"].Value == null ? "" : serviceObject.Properties["MethodPropertiesToExclude"].Value.ToString();
            string strIgnoreIfDefaultLoadFound = serviceObject.Properties["IgnoreIfDefaultLoadFound"].Value == null ? "" : serviceObject.Properties["IgnoreIfDefaultLoadFound"].Value.ToString();
            string strReturnOnlyKeys = serviceObject.Properties["ReturnOnlyKeys"].Value == null ? "" : serviceObject.Properties["ReturnOnlyKeys"].Value.ToString();
            string strReturnDefaultLoadProperties = serviceObject.Properties["ReturnDefaultLoadProperties"].Value == null ? "" : serviceObject.Properties["ReturnDefaultLoadProperties"].Value.ToString();

            // bool.TryParse ignores case and yields false for empty or unrecognised text, so
            // 'True' and 'true' switch a flag on and anything else leaves it off.
            bool.TryParse(strIgnoreIfDefaultLoadFound, out ignoreIfDefaultLoadFound);
            bool.TryParse(strReturnDefaultLoadProperties, out returnDefaultLoadProperties);
            bool.TryParse(strReturnOnlyKeys, out returnOnlyKeys);

            // Only 'input' and 'return', in any casing, are accepted. Any other value, including
            // an empty one, throws ArgumentException before the server is contacted.
            switch (methodPropertyType.ToLowerInvariant())
            {
                case "input":
                    isReturnProperties = false;
                    break;
                case "return":
                    isReturnProperties = true;
                    break;
                default:
                    throw new ArgumentException(Resource.error_InvalidPropertyType);

            }

            returnTable = new DataTable("resultTable");
            // The invariant locale fixes how this table compares and formats strings, independent
            // of the process culture.
            returnTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            returnTable.Columns.Add("MethodPropertyName", typeof(System.String));
            returnTable.Columns.Add("MethodPropertyDisplayName", typeof(System.String));
            returnTable.Columns.Add("MethodPropertyType", typeof(System.String));
            returnTable.AcceptChanges();

            // Access the Object Model
            SmartObjectClientServer smartObjectServer = new SmartObjectClientServer();

            using (smartObjectServer.CreateConnection())
            {

                smartObjectServer.Connection.Open(_connectionString);

                SmartObject smartObject = smartObjectServer.GetSmartObject(smartObjectName);

                PropertyReferenceCollection arguments = null;

                // Default methods are optional, so both the Default object and its collection are
                // checked for null first.
                if (smartObject.Default != null && smartObject.Default.DefaultMethods != null)
                {
                    foreach (DefaultMethod defMethod in smartObject.Default.DefaultMethods)
                    {
                        if (defMethod.Type == DefaultsMethodType.LoadEvent)
                        {
                            // return empty result table if there is a default Load method and
                            // ignoreIfDefaultLoadFound is true
                            if (ignoreIfDefaultLoadFound)
                            {
                                // This check comes before any method lookup. With the flag on, a
                                // SmartObject that has a default Load method gives an empty table
                                // even when MethodName names no method.
                                return returnTable;
                            }

                            // Keep the name of the default method if 
                            // if returnDefaultLoadProperty is true
                            if (returnDefaultLoadProperties)
                            {
                                // The first Load default's name is kept and the scan stops. With
                                // the flag off, the loop goes on without effect and
                                // defaultLoadMethodName stays empty.
                                defaultLoadMethodName = defMethod.Method.Name;
                                break;
                            }
                        }
                    }
                }

                // return only key properties
                if (returnOnlyKeys)
                {
                    // get unique id properties
                    List<string> keyProperties = GetPropertyNames(smartObject, methodName, isReturnProperties, string.Empty);

                    // failed to find unique id properties for methodName then try for Default Method
                    keyProperties = keyProperties.Count > 0 ? keyProperties : (!string.IsNullOrEmpty(defaultLoadMethodName) ? GetPropertyNames(smartObject, defaultLoadMethodName, isReturnProperties, methodName) : new List<string>());

                    // If the keys found are Id and Code, the single row holds 'Id;Code' as both
                    // name and display name, typed as Text. When no key is found, even through the
                    // default Load fallback, execution falls through to the full property listing.
                    if (keyProperties.Count > 0)
                    {
                        string propName = string.Join(";", keyProperties);
                        DataRow row = returnTable.NewRow();
                        row["MethodPropertyName"] = propName;
                        row["MethodPropertyDisplayName"] = propName;
                        row["MethodPropertyType"] = SourceCode.SmartObjects.Client.PropertyType.Text;


                        returnTable.Rows.Add(row);

                        // only one row is needed when returnOnlyKeys property is true
                        return returnTable;
                    }
                }

                // get all property properties for methodName
                if (smartObject.ListMethods.Contains(methodName))
                {
                    // ListMethods is searched before Methods, so when both hold the same name the
                    // list method's properties are used.
                    arguments = isReturnProperties ? smartObject.ListMethods[methodName].ReturnProperties : smartObject.ListMethods[methodName].InputProperties;
                }
                else if (smartObject.Methods.Contains(methodName))
                {
                    arguments = isReturnProperties ? smartObject.Methods[methodName].ReturnProperties : smartObject.Methods[methodName].InputProperties;
                }
                else
                {
                    // An unknown method name raises an exception whose message is formatted with
                    // the method name and the SmartObject's display name.
                    throw new System.Exception(String.Format(Resource.error_MethodDoesNotExistOnSmartObject, methodName, smartObject.Metadata.DisplayName));
                }

                // A null property collection leaves the table empty rather than failing.
                if (arguments != null)
                {

                    foreach (SmartProperty argument in arguments)
                    {
                        DataRow row = returnTable.NewRow();
                        row["MethodPropertyName"] = argument.Name;
                        row["MethodPropertyDisplayName"] = argument.Metadata.DisplayName;
                        row["MethodPropertyType"] = argument.Type;

                        returnTable.Rows.Add(row);
                    }// end foreach (SmartProperty argument in arguments)

                } // end if (arguments != null)
            }

            return returnTable;
        }

        /// <summary>
        /// Works like ExecuteGetSmartObjectMethods but reads methods from the caller's XML instead
        /// of the server. Each child of the root is treated as a method with name, type and
        /// displayName attributes and optional service/key children. Here MethodType is one value
        /// compared case-insensitively and is not split, so 'read,list' matches no method.
        /// </summary>
        internal DataTable ExecuteGetSmartObjectMethodsFromDefinitionXml(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            string helperString = string.Empty;
            // ExecuteGetSmartObjectMethods calls this only after checking that MethodDefinitionXml
            // is non-empty; a null value would throw here.
            string methodDefinitionsXml = serviceObject.Properties["MethodDefinitionXml"].Value.ToString();
            string methodType = serviceObject.Properties["MethodType"].Value == null ? "" : serviceObject.Properties["MethodType"].Value.ToString();
            string filterType = serviceObject.Properties["FilterMethodName"].Value == null ? "" : serviceObject.Properties["FilterMethodName"].Value.ToString();
            string methodName = serviceObject.Properties["MethodMetadata"].Value == null ? "" : serviceObject.Properties["MethodMetadata"].Value.ToString();

            // Same wildcard parsing as in ExecuteGetSmartObjectMethods: '*x*' is Contains, '*x' is
            // EndsWith, 'x*' is StartsWith, and anything else applies no filter.
            string methodFilter = "None";
            if (filterType.StartsWith("*") & filterType.EndsWith("*"))
            {
                methodFilter = "Contains";
                filterType = filterType.Split(new char[] { '*' }).ToList()[1];

            }
            else if (filterType.StartsWith("*"))
            {
                methodFilter = "EndsWith";
                filterType = filterType.Split(new char[] { '*' }).ToList()[1];
            }
            else if (filterType.EndsWith("*"))
            {
                methodFilter = "StartsWith";
                filterType = filterType.Split(new char[] { '*' }).ToList()[0];
            }

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("MethodName", typeof(System.String));
            returnTable.Columns.Add("MethodDisplayName", typeof(System.String));
            returnTable.Columns.Add("MethodType", typeof(System.String));

            returnTable.AcceptChanges();

            // Malformed XML throws XmlException straight to the caller; unlike the properties
            // variant, it is not wrapped.
            XElement methods = XElement.Parse(methodDefinitionsXml);
            
            string name = string.Empty;

            foreach (XElement method in methods.Elements())
            {
                 DataRow row = returnTable.NewRow();
                
                    if (!string.IsNullOrEmpty(methodType))
                    {
                        helperString = method.Attribute("type").Value;

                        // Case-insensitive equality, so a stored type 'Read' matches 'read' or
                        // 'READ'.
                        if (methodType.ToLower().Equals(helperString.ToLower(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            name = method.Attribute("name").Value;
                            
                            if (canAddValue(name, methodFilter, filterType))
                            {
                                row["MethodName"] = name;     
                           
                                if (String.IsNullOrEmpty(methodName))
                                {
                                    // The displayName attribute is required whenever it is used; a
                                    // method without it makes .Value throw.
                                    row["MethodDisplayName"] = method.Attribute("displayName").Value;
                                }
                                else if (method.XPathSelectElement("service/key[@name='" + methodName + "']") != null)
                                {
                                    row["MethodDisplayName"] = method.XPathSelectElement("service/key[@name='" + methodName + "']").Value;
                                }
                                else
                                {
                                    row["MethodDisplayName"] = method.Attribute("displayName").Value;                                    
                                }                 
                                row["MethodType"] = helperString;

                                returnTable.Rows.Add(row);
                            }
                        }
                    }
                    else
                    {
                        name = method.Attribute("name").Value;
                        if (canAddValue(name, methodFilter, filterType))
                        {
                            row["MethodName"] = name; 
                            
                            if (String.IsNullOrEmpty(methodName))
                            {
                                row["MethodDisplayName"] = method.Attribute("displayName").Value;
                            }
                            else if (method.XPathSelectElement("service/key[@name='" + methodName + "']") != null)
                            {
                                row["MethodDisplayName"] = method.XPathSelectElement("service/key[@name='" + methodName + "']").Value;
                            }
                            else
                            {
                                row["MethodDisplayName"] = method.Attribute("displayName").Value;
                            }  

                            row["MethodType"] = method.Attribute("type").Value;

                            returnTable.Rows.Add(row);
                         }
                    }

                    // This sort runs inside the loop, so after every method returnTable is
                    // replaced by a sorted copy, and later rows are added to that copy. The final
                    // table is still sorted by display name. With no methods at all, the unsorted
                    // empty table is returned.
                    DataView dataView = returnTable.DefaultView;
                    dataView.Sort = "[MethodDisplayName] ASC";
                    returnTable = dataView.ToTable();                    
                }

            return returnTable;
        }

        /// <summary>
        /// Describes the input or return properties of one method in the caller's definition XML as
        /// a single XML string. The one result row holds a Fields element with a ReturnMapping
        /// attribute and one Field element per property, minus any names listed in
        /// MethodPropertiesToExclude. Each Field gives the display name, SmartObject type, mapped
        /// .NET type, required flag, maximum length and an empty Value element.
        /// </summary>
        internal DataTable ExecuteGetSmartObjectMethodPropertiesFromDefinitionXml(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            bool isReturnProperties = false;
            bool hasReturnMapping = false;

            XElement methodDefinitionsXml;
            List<string> propertiesToExclude = null;

            string smartObjectDefinitionsXml = serviceObject.Properties["MethodDefinitionXml"].Value.ToString();
            string methodName = serviceObject.Properties["MethodName"].Value == null ? "" : serviceObject.Properties["MethodName"].Value.ToString();
            string methodPropertyType = serviceObject.Properties["MethodPropertiesType"].Value == null ? "" : serviceObject.Properties["MethodPropertiesType"].Value.ToString();
            string methodPropertiesToExclude = serviceObject.Properties["MethodPropertiesToExclude"].Value == null ? "" : serviceObject.Properties["MethodPropertiesToExclude"].Value.ToString();

            // Both accepted values set isReturnProperties, which here only marks the type as
            // valid. hasReturnMapping is what tells input from return in the output, and the
            // second switch below picks the matching child element.
            switch (methodPropertyType.ToLowerInvariant())
            {
                case "input":
                    isReturnProperties = true;
                    break;
                case "return":
                    hasReturnMapping = true;
                    isReturnProperties = true;
                    break;
                default:
                    isReturnProperties = false;
                    break;
            }

            
            if (!isReturnProperties)
            {
                // Any value other than input or return, in any casing, ends here.
                throw new System.Exception(Resource.error_InvalidPropertyType);
            }

            // Exclusions may be separated by commas or, failing that, semicolons. Entries are not
            // trimmed and matching is case-sensitive, so 'Id,Name' excludes Id and Name, but 'Id,
            // Name' excludes Id and ' Name'. When empty, nothing is excluded and the list stays
            // null.
            if (!String.IsNullOrEmpty(methodPropertiesToExclude))
            {
                if (methodPropertiesToExclude.Contains(","))
                {
                    propertiesToExclude = methodPropertiesToExclude.Split(new char[] { ',' }).ToList();
                }
                else if (methodPropertiesToExclude.Contains(";"))
                {
                    propertiesToExclude = methodPropertiesToExclude.Split(new char[] { ';' }).ToList();
                }
                else
                {
                    propertiesToExclude = new List<string>();
                    propertiesToExclude .Add(methodPropertiesToExclude);
                }
            }

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("MethodPropertiesXml", typeof(System.String));
            returnTable.AcceptChanges();
 
            // Load the method definitions xml
            try
            {
                // A parse failure is rethrown as a plain Exception carrying the resource message;
                // the original XmlException is not attached.
                methodDefinitionsXml = XElement.Parse(smartObjectDefinitionsXml);
            } catch (XmlException)
            {
                 throw new System.Exception(Resource.error_InvalidXmlException);
            }
            // Select the Method for which we are looking for properties
            XElement methodNode = methodDefinitionsXml.XPathSelectElement("method[@name='" + methodName + "']");

            // Prepare output xml for properties
            XElement propertiesNode = new XElement("Fields");            
            // ReturnMapping is written with bool.ToString, giving 'True' for return properties and
            // 'False' for input.
            propertiesNode.Add(new XAttribute("ReturnMapping", hasReturnMapping.ToString()));

            // The method is found by exact name among the root's direct method children, and an
            // apostrophe in MethodName makes that XPath invalid. When no method matches, the else
            // branch throws instead of returning an empty Fields element.
            if (methodNode != null)
            {
                XElement methodProperties = null;

                switch (methodPropertyType.ToLowerInvariant())
                {
                    case "input":
                        methodProperties = methodNode.Element("input");
                        break;
                    case "return":
                        methodProperties = methodNode.Element("return");
                        break;
                }

                // A method without an input (or return) element still yields the one row, holding
                // an empty Fields element.
                if (methodProperties != null)
                {

                    foreach (XElement property in methodProperties.Elements())
                    {
                        // Prepare this output node
                        string propName = string.Empty;
                        string propDisplayName = string.Empty;
                        string propSoType = string.Empty;
                        string propDotNetType = string.Empty;
                        string propMaxLength = string.Empty;
                        bool propRequired = false;

                        // Read the definitions from child nodes
                        propName = property.Attribute("name").Value;

                        // propName is read first because the exclusion test needs it; a property
                        // element without a name attribute throws on .Value.
                        if (propertiesToExclude != null && propertiesToExclude.Contains(propName))
                        {
                            //meaning this is a property that need to exclude
                            continue;
                        }

                        // Fallbacks: the display name defaults to the property name, the type to
                        // 'text', the maximum length to an empty string, and required to false,
                        // because TryParse on empty or unparsable text yields false.
                        propDisplayName = property.Attribute("displayName") != null ? property.Attribute("displayName").Value : propName;
                        propSoType = property.Attribute("sotype") != null ? property.Attribute("sotype").Value : "text";
                        // sotype 'number' maps to System.Int64 and 'yesno' to System.Boolean; an
                        // unrecognised type maps to System.String.
                        propDotNetType = GetDotNetType(propSoType); // Mapping this to .Net type for later validation
                        propMaxLength = property.Attribute("maxlength") != null ? property.Attribute("maxlength").Value : string.Empty;
                        bool.TryParse(property.Attribute("required") != null ? property.Attribute("required").Value : string.Empty, out propRequired); // the Try to make sure we default it to False in case element not there
                        
                        // Create an element for this property
                        XElement fieldNode = new XElement("Field");

                        // Add Property Display Name
                        XElement fieldTitle = new XElement("Title");
                        fieldTitle.Value = propDisplayName;
                        fieldNode.Add(fieldTitle);

                        // Add Property SmartObject Type
                        XElement fieldType = new XElement("Type");
                        fieldType.Value = propSoType;
                        fieldNode.Add(fieldType);

                        // Add Property attributes
                        XAttribute fieldId = new XAttribute("id", propName);                        
                        // datatype repeats the SmartObject type already held in the Type element.
                        // The finished element is a Field with datatype, required and id
                        // attributes and Title, Type, Value, DotNetType and MaxLength children, in
                        // that order.
                        XAttribute fieldDataType = new XAttribute("datatype", fieldType.Value);
                        XAttribute fieldRequired = null;
                        fieldRequired = new XAttribute("required", propRequired.ToString());
                        fieldNode.Add(fieldDataType);
                        fieldNode.Add(fieldRequired);
                        fieldNode.Add(fieldId);
                        
                        // Add Property Value
                        XElement fieldValue = new XElement("Value");
                        fieldValue.Value = "";
                        fieldNode.Add(fieldValue);

                        // Add Property .Net Type
                        XElement dotNetType = new XElement("DotNetType");
                        dotNetType.Value = propDotNetType;
                        fieldNode.Add(dotNetType);

                        // Add Property MaxLength
                        XElement maxLength = new XElement("MaxLength");
                        maxLength.Value = propMaxLength;
                        fieldNode.Add(maxLength);

                        // Add the property xml element to the properties collection node
                        propertiesNode.Add(fieldNode);

                    } // end foreach (XElement property in methodProperties.Elements())
                }
            }
            else
            {
                throw new System.Exception(Resource.error_MethodDoesNotExist);
            }


            // Prepare the output table
            DataRow row = returnTable.NewRow();
            // The whole Fields element is serialised into one string cell, so the table has
            // exactly one row whenever this point is reached.
            row["MethodPropertiesXml"] = propertiesNode.ToString();
            returnTable.Rows.Add(row);
            

            return returnTable;
        }

        /// <summary>
        /// Refreshes a service instance and then regenerates the SmartObjects related to it. It
        /// uses two separate connections: the service management server for the refresh, then the
        /// SmartObject management server for generation. The steps run in that order, each
        /// connection closed by its using block before the next opens.
        /// </summary>
        internal DataTable ExecuteRefreshServiceInstance(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null; ;

            // ServiceInstanceGuid must parse as a GUID, or the call fails before connecting.
            Guid serviceInstanceGuid = new Guid(serviceObject.Properties["ServiceInstanceGuid"].Value.ToString());

            // Access the Object Model
            SourceCode.SmartObjects.Services.Management.ServiceManagementServer smartObjectServer = new SourceCode.SmartObjects.Services.Management.ServiceManagementServer();
            using (smartObjectServer.CreateConnection())
            {
                smartObjectServer.Connection.Open(_connectionString);
                smartObjectServer.RefreshServiceInstance(serviceInstanceGuid);
            }// end using (smartObjectServer.CreateConnection())

            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();

            using (smartObjectManagementServer.CreateConnection())
            {

                smartObjectManagementServer.Connection.Open(_connectionString);

                // Generate all the Related SmartObjects
                smartObjectManagementServer.GenerateSmartObjects(serviceInstanceGuid, true, true, true);
            }// end using (smartObjectManagementServer.CreateConnection())

            // returnTable is never assigned, so callers receive null rather than an empty table.
            return returnTable;
        }

        /// <summary>
        /// Reports, in one Boolean row, whether the named SmartObject's definition contains a
        /// method element whose name matches exactly, case-sensitively.
        /// </summary>
        internal DataTable ExecuteDoesMethodExistOnSmartObject(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            bool methodExists = false;

            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
            // Both SmartObjectName and MethodName are required; a null value throws on ToString.
            string methodName = serviceObject.Properties["MethodName"].Value.ToString();

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("MethodExists", typeof(System.Boolean));
            returnTable.AcceptChanges();

            // Access the Object Model
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();

            using (smartObjectManagementServer.CreateConnection())
            {

                smartObjectManagementServer.Connection.Open(_connectionString);
                
                // The definition must contain a methods element, otherwise Element returns null
                // and the XPath call below throws.
                XElement methods = XElement.Parse(smartObjectManagementServer.GetSmartObjectDefinition(smartObjectName)).Element("methods");


                // The name is embedded in single quotes, so a method name containing an apostrophe
                // makes the XPath invalid.
                if (methods.XPathSelectElement("method[@name='" + methodName + "']") != null)
                {
                    methodExists = true;
                }

                DataRow row = returnTable.NewRow();

                row["MethodExists"] = methodExists;

                returnTable.Rows.Add(row);
            }

            return returnTable;
        
        }

        /// <summary>
        /// Reports, in one Boolean row, whether the server returns a non-empty definition for the
        /// SmartObject name. It goes through the private SmartObjectServiceFunctionsMethods class,
        /// which calls GetSmartObjectDefinition remotely and hands back the raw string.
        /// </summary>
        internal DataTable ExecuteDoesSmartObjectExist(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            bool soExists = false;

            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();

            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("SmartObjectExist", typeof(System.Boolean));
            returnTable.AcceptChanges();

            // Access the Object Model
            SmartObjectServiceFunctionsMethods smartObjectManagementServer = new SmartObjectServiceFunctionsMethods();
            using (smartObjectManagementServer.CreateConnection())
            {

                smartObjectManagementServer.Connection.Open(_connectionString);

                // Existence is decided only by the string being non-empty; the definition is not
                // parsed.
                if (!string.IsNullOrEmpty(smartObjectManagementServer.GetSmartObjectDefinition(smartObjectName)))
                {
                    soExists = true;
                }

                DataRow row = returnTable.NewRow();
                // One Row
                row["SmartObjectExist"] = soExists;

                returnTable.Rows.Add(row);
            }

            return returnTable;
        }

        /// <summary>
        /// Collects, for one SmartObject method, the service types of its service instances and the
        /// types and names of its service objects. Each goes into one row as a semicolon-separated
        /// string. A missing definition gives a row of three empty strings, and a definition
        /// without the method throws MissingMethodException.
        /// </summary>
        internal DataTable ExecuteGetMethodServiceTypes(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;
            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
            string methodName = serviceObject.Properties["MethodName"].Value.ToString();
            string serviceTypes = string.Empty;
            string serviceObjectTypes = string.Empty;
            string serviceObjectNames = string.Empty;

            // Access the Object Model
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();

            returnTable = new DataTable("resultTable");
            returnTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            returnTable.Columns.Add("ServiceTypes", typeof(System.String));
            returnTable.Columns.Add("ServiceObjectTypes", typeof(System.String));
            returnTable.Columns.Add("ServiceObjectNames", typeof(System.String));

            using (smartObjectManagementServer.CreateConnection())
            {
               
                smartObjectManagementServer.Connection.Open(_connectionString);

                string definitionXml = smartObjectManagementServer.GetSmartObjectDefinition(smartObjectName);

                if (!string.IsNullOrEmpty(definitionXml))
                {

                    XElement method = XElement.Parse(definitionXml).XPathSelectElement("methods/method[@name='" + methodName + "']");

                    if (method != null)
                    {

                        IEnumerable<XElement> serviceNode = method.XPathSelectElements("serviceinstances/serviceinstance");
                        IEnumerable<XElement> objects = null;

                        // Types are joined in document order, each followed by ';'. Instances
                        // without a type attribute are skipped, and repeats are not merged, so two
                        // instances of type A give 'A;A;'.
                        if (serviceNode != null && serviceNode.Count() > 0)
                        {
                            foreach (XElement service in serviceNode)
                            {
                                if (service.Attribute("type") != null)
                                {
                                    serviceTypes = serviceTypes + service.Attribute("type").Value + ";";
                                }
                            }
                        }

                        objects = method.XPathSelectElements("serviceinstances/serviceinstance/objects/object"); ;
                        if (objects != null && objects.Count() > 0)
                        {


                            // Object types and names are gathered independently. An object lacking
                            // one of the attributes adds only to the other list, so positions in
                            // the two strings need not line up.
                            foreach (XElement svObject in objects)
                            {
                                if (svObject.Attribute("type") != null)
                                {
                                    serviceObjectTypes = serviceObjectTypes + svObject.Attribute("type").Value + ";";

                                }

                                if (svObject.Attribute("name") != null)
                                {
                                    serviceObjectNames = serviceObjectNames + svObject.Attribute("name").Value + ";";
                                }

                            }
                         }
                    }
                    else
                    {
                         throw new System.MissingMethodException(Resource.error_MethodDoesNotExist);
                    }
                }

            }
            DataRow row = returnTable.NewRow();

            // Trim removes semicolons at both ends, so 'A;B;' becomes 'A;B'. The row is built
            // after the connection has closed.
            row["ServiceTypes"] = serviceTypes.Trim(new char[] { ';' });
            row["ServiceObjectTypes"] = serviceObjectTypes.Trim(new char[] { ';' });
            row["ServiceObjectNames"] = serviceObjectNames.Trim(new char[] { ';' });
            returnTable.Rows.Add(row);

            return returnTable;
        }

        /// <summary>
        /// Builds the SmartObject list for a service instance's folder tree. It resets
        /// _addedCategories, creates _dt, reads the folder XML and the instance's SmartObjects, and
        /// may derive the start folder from a SmartObject's service object. When the start folder
        /// or the whole tree has no children, it lists every SmartObject flat through
        /// getRootSmartObjects. Otherwise it walks the tree through getServiceObjectsInFolder,
        /// which adds category rows for flagged folders and SmartObject rows for the rest.
        /// </summary>
        internal DataTable ExecuteGetSmartObjectsForServiceFolders(ServiceInstance Service, ServiceObject serviceObject)
        {
            String definitionsXml = String.Empty;
            SmartObjectDefinitionsPublish serviceObjectDefinitionsPublish = null;
            SmartObjectExplorer smartObjectsExplorer = null;
            XElement folders = null;
            XElement serviceFolders = null;
            // Reset on each call, so breadcrumb paths from an earlier call do not block rows now;
            // _excludeSmartObjects is not reset here.
            _addedCategories = new List<string>();

            try
            {
                _dt = new DataTable("resultTable");
                _dt.Columns.Add("ParentCategory", typeof(System.String));
                _dt.Columns.Add("ParentCategoryFullPath", typeof(System.String));
                _dt.Columns.Add("SmartObjectGuid", typeof(System.Guid));
                _dt.Columns.Add("SmartObjectName", typeof(System.String));
                _dt.Columns.Add("SmartObjectDisplayName", typeof(System.String));
                _dt.Columns.Add("SmartObjectDescription", typeof(System.String));
                _dt.Columns.Add("SmartObjectValue", typeof(System.String));
                _dt.AcceptChanges();

                // ServiceInstanceGuid is required and must parse as a GUID; the other inputs
                // default to empty strings.
                Guid serviceInstanceGuid = new Guid(serviceObject.Properties["ServiceInstanceGuid"].Value.ToString());
                string serviceObjectName = serviceObject.Properties["ServiceObjectName"].Value == null ? "" : serviceObject.Properties["ServiceObjectName"].Value.ToString();
                string parentCategory = serviceObject.Properties["ParentCategory"].Value == null ? "" : serviceObject.Properties["ParentCategory"].Value.ToString();
                string parentCategoryFullPath = serviceObject.Properties["ParentCategoryFullPath"].Value == null ? "" : serviceObject.Properties["ParentCategoryFullPath"].Value.ToString();
                string smartObjectName = serviceObject.Properties["SmartObjectName"].Value == null ? "" : serviceObject.Properties["SmartObjectName"].Value.ToString();

                // Access the Object Model
                SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
                using (smartObjectServer.CreateConnection())
                {

                    smartObjectServer.Connection.Open(_connectionString);

                    // The folder tree and the SmartObject list both come from the server for the
                    // same instance guid; everything below works from these two results.
                    serviceFolders = XElement.Parse(smartObjectServer.GetServiceFolders(serviceInstanceGuid));
                    smartObjectsExplorer = smartObjectServer.GetSmartObjects(serviceInstanceGuid);

                    // if SmartObject exists then it is of category type for a Field
                    bool isFieldSmartObject = !String.IsNullOrEmpty(smartObjectName) && smartObjectsExplorer.SmartObjects.Where( i => i.Name.Equals(smartObjectName) ).Count() > 0;

                    // if true then fetch the Service Folder information for the field
                    if (isFieldSmartObject)
                    {
                        // Fetch the SmartObject definition
                        string smoDefinitionXml = smartObjectServer.GetSmartObjectDefinition(smartObjectName);

                        if (!String.IsNullOrEmpty(smoDefinitionXml))
                        {
                            XElement smoDefinition = XElement.Parse(smoDefinitionXml);

                            // check if Service Object information is available in SmartObject definition
                            if (smoDefinition.XPathSelectElement("metadata/service/key[@name='serviceobject']") != null)
                            {
                                // get service folder information from service definition
                                if (serviceFolders.XPathSelectElement("//object[@name='" + smoDefinition.XPathSelectElement("metadata/service/key[@name='serviceobject']").Value + "']") != null)
                                {
                                    // getXPathToRoot returns a path derived from the flagged
                                    // folders above the object and adds breadcrumb rows to _dt for
                                    // new paths. When no folder qualifies it returns an empty
                                    // string. That replaces the caller's ParentCategoryFullPath
                                    // and leads to the top-level walk below.
                                    parentCategoryFullPath = getXPathToRoot(serviceFolders.XPathSelectElement("//object[@name='" + smoDefinition.XPathSelectElement("metadata/service/key[@name='serviceobject']").Value + "']"));
                                }
                            }
                        }
                    } // end if(isFieldSmartObject)

                    // parent category full path has the relevant folder to get the SmartObjects, Note: in wizards smartobject name and service object has the same name space
                    // so check if it is valid GUID or XPath
                    if (!String.IsNullOrEmpty(parentCategoryFullPath))
                    {
                        // A path that parses as a GUID is treated as no folder, leaving folders
                        // null. Any other non-empty value is evaluated as an XPath against the
                        // folder tree, and an expression that fails to compile throws from inside
                        // the catch. A path that selects nothing also leaves folders null.
                        try
                        {
                            new Guid(parentCategoryFullPath);
                        }
                        catch
                        {
                            // check if folder exists else move to root smartobjects
                            folders = serviceFolders.XPathSelectElement(parentCategoryFullPath);
                        }
                    }

                    

                    if (folders != null)
                    {
                        // A selected folder with no child elements leaves nothing to walk, so
                        // every SmartObject of the instance not already excluded is listed flat.
                        if (!folders.HasElements)
                        {

                            getRootSmartObjects(smartObjectsExplorer, "", smartObjectServer);
                        }
                        else
                        {
                           
                            // All SmartObject definitions of the instance are fetched in one call
                            // and wrapped once, so the recursive walk can search them without
                            // further server calls. If the server returns an empty string, the
                            // wrapper stays null.
                            definitionsXml = smartObjectServer.GetSmartObjectDefinitions( smartObjectsExplorer.SmartObjects.Select(i => i.Guid).ToArray(), true );

                            if (!string.IsNullOrEmpty(definitionsXml))
                            {
                                serviceObjectDefinitionsPublish = SmartObjectDefinitionsPublish.Create(definitionsXml);
                            }

                            // The walk starts at the selected folder's own 'folders' child and
                            // extends parentCategoryFullPath, so the paths it builds continue from
                            // that folder.
                            getServiceObjectsInFolder(folders.Element("folders"), serviceObjectName, parentCategory, smartObjectServer, parentCategoryFullPath, smartObjectsExplorer, serviceObjectDefinitionsPublish);
                        }
                    }
                    else
                    {
                        // No usable start folder: the path is cleared so the paths built by the
                        // walk start from the tree root.
                        parentCategoryFullPath = string.Empty;

                        if (!serviceFolders.HasElements)
                        {
                            getRootSmartObjects(smartObjectsExplorer, "", smartObjectServer);
                            
                        }
                        else
                        {
                            definitionsXml = smartObjectServer.GetSmartObjectDefinitions(smartObjectsExplorer.SmartObjects.Select(i => i.Guid).ToArray(), true);

                            if (!string.IsNullOrEmpty(definitionsXml))
                            {
                                serviceObjectDefinitionsPublish = SmartObjectDefinitionsPublish.Create(definitionsXml);
                            }

                            // Top-level walk over the root's 'folders' element, starting from an
                            // empty path.
                            getServiceObjectsInFolder(serviceFolders.Element("folders"), serviceObjectName, parentCategory, smartObjectServer, parentCategoryFullPath, smartObjectsExplorer, serviceObjectDefinitionsPublish);
                        }
                    }

                    DataView dataView = _dt.DefaultView;
                    dataView.Sort = "[SmartObjectDisplayName] ASC";
                    // _dt is replaced by the sorted copy, which is what the caller receives.
                    _dt = dataView.ToTable();
                }// end using (smartObjectServer.CreateConnection())

                return _dt;
            }
            finally
            {
                // Runs after the return value is taken, so clearing these references does not
                // change the returned table. Nulling _serviceObjectSmartObjects does not disturb
                // later calls, because getServiceObjectsInFolder assigns a new list before using
                // it.
                smartObjectsExplorer = null;
                serviceFolders = null;
                folders = null;
                definitionsXml = null;
                serviceObjectDefinitionsPublish = null;
                _serviceObjectSmartObjects = null;
            }

        }

        /// <summary>
        /// Reads the SmartObject's definition and returns one row for the first service instance
        /// referenced under its methods, the first match in document order. The guid and name
        /// attributes are required there, while display name and description fall back to empty
        /// strings. A definition with no such element makes .Attribute throw on null.
        /// </summary>
        internal DataTable ExecuteGetServiceInstanceForSmartObject(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
                        
            returnTable = new DataTable("resultTable");
            returnTable.Columns.Add("ServiceInstanceGuid", typeof(System.Guid));
          
            returnTable.Columns.Add("ServiceInstanceName", typeof(System.String));
            returnTable.Columns.Add("ServiceInstanceDisplayName", typeof(System.String));
            returnTable.Columns.Add("ServiceInstanceDescription", typeof(System.String));

            returnTable.AcceptChanges();


            // Access the Object Model
            SourceCode.SmartObjects.Management.SmartObjectManagementServer smartObjectServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            using (smartObjectServer.CreateConnection())
            {

                smartObjectServer.Connection.Open(_connectionString);
                
                XElement xmlDef = XElement.Parse(smartObjectServer.GetSmartObjectDefinition(smartObjectName));                            
                                
                DataRow row = returnTable.NewRow();
                row["ServiceInstanceGuid"] = xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance").Attribute("guid").Value.ToString();
                row["ServiceInstanceName"] = xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance").Attribute("name").Value.ToString();
                row["ServiceInstanceDisplayName"] = xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance/metadata/display/displayname") != null ? xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance/metadata/display/displayname").Value : string.Empty;
                row["ServiceInstanceDescription"] = xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance/metadata/display/description") != null ? xmlDef.XPathSelectElement("methods/method/serviceinstances/serviceinstance/metadata/display/description").Value : string.Empty;

                returnTable.Rows.Add(row);

                DataView dataView = returnTable.DefaultView;
                dataView.Sort = "[ServiceInstanceName] ASC";
                returnTable = dataView.ToTable();

            }

            return returnTable;
        }

         /// <summary>
         /// Returns one row with the type of the named method, searching ListMethods before
         /// Methods. An unknown or empty method name throws with a message formatted from the
         /// method name and the SmartObject's display name.
         /// </summary>
         internal DataTable ExecuteGetSmartObjectMethodType(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
            string methodName = serviceObject.Properties["MethodName"].Value == null ? "" : serviceObject.Properties["MethodName"].Value.ToString();

            returnTable = new DataTable("resultTable");
            returnTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            returnTable.Columns.Add("MethodType", typeof(System.String));
            returnTable.AcceptChanges();

            // Access the Object Model
            SmartObjectClientServer smartObjectServer = new SmartObjectClientServer();
            using (smartObjectServer.CreateConnection())
            {

                smartObjectServer.Connection.Open(_connectionString);

                SmartObject smartObject = smartObjectServer.GetSmartObject(smartObjectName);
                if (smartObject.ListMethods.Contains(methodName))
                {
                    DataRow row = returnTable.NewRow();
                    row["MethodType"] = smartObject.ListMethods[methodName].Type;
                    returnTable.Rows.Add(row);
                }
                else if (smartObject.Methods.Contains(methodName))
                {
                    DataRow row = returnTable.NewRow();
                    row["MethodType"] = smartObject.Methods[methodName].Type;
                    returnTable.Rows.Add(row);
                }
                else
                {
                    throw new System.Exception(String.Format(Resource.error_MethodDoesNotExistOnSmartObject, methodName, smartObject.Metadata.DisplayName));
                }
            }

            return returnTable;
        }

        /// <summary>
        /// Returns one row holding the name of the SmartObject's default Load method. The loop does
        /// not stop at a match, so if several Load defaults exist the last one wins. With none, the
        /// row holds an empty string.
        /// </summary>
        internal DataTable ExecuteGetDefaultLoadMethod(ServiceInstance Service, ServiceObject serviceObject)
        {
            DataTable returnTable = null;

            returnTable = new DataTable("resultTable");
            returnTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            returnTable.Columns.Add("MethodName", typeof(System.String));
            returnTable.AcceptChanges();

            // Access the Object Model
            SmartObjectClientServer smartObjectServer = new SmartObjectClientServer();
            // SmartObjectName is required; a null value throws on ToString before the connection
            // is opened.
            string smartObjectName = serviceObject.Properties["SmartObjectName"].Value.ToString();
            string defaultMethodName = string.Empty;

             using (smartObjectServer.CreateConnection())
            {
                smartObjectServer.Connection.Open(_connectionString);

                SmartObject smartObject = smartObjectServer.GetSmartObject(smartObjectName);

                if (smartObject.Default != null && smartObject.Default.DefaultMethods != null && smartObject.Default.DefaultMethods.Count > 0)
                {
                    foreach (DefaultMethod defMethod in smartObject.Default.DefaultMethods)
                    {
                        if (defMethod.Type == DefaultsMethodType.LoadEvent)
                        {
                            defaultMethodName = defMethod.Method.Name;
                        }
                    }
                }// end if (smartObject.Default != null && smartObject.Default.DefaultMethods != null && smartObject.Default.DefaultMethods.Count > 0
            }
            DataRow newRow = returnTable.NewRow();
            newRow["MethodName"] = defaultMethodName;
            returnTable.Rows.Add(newRow);
            
            return returnTable;
        }

        #endregion

        #region Helper Functions


        /// <summary>
        /// Recursively walks one 'folders' element of the service folder tree, adding rows to _dt.
        /// A folder flagged for the breadcrumb control becomes a single category row, and its
        /// contents are not visited. Any other folder is descended into first. Then the service
        /// objects it holds are matched against the SmartObject definitions, and each match not yet
        /// listed and not a field SmartObject gets a row.
        /// </summary>
        public void getServiceObjectsInFolder(XElement serviceFolders, string serviceObjectType, string categoryName, SourceCode.SmartObjects.Management.SmartObjectManagementServer server, string fullPath, SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjectsExplorer, SmartObjectDefinitionsPublish smartObjectDefinitionsPublish)
        {
            // parentPath keeps the incoming path, so each sibling builds its fullPath from it and
            // not from the previous sibling's path.
            string parentPath = fullPath;
            foreach (XElement folder in serviceFolders.Elements())
            {
                List<string> smartObjectsInFolder = new List<string>();

                string folderName = folder.Attribute("name") == null ? "" : folder.Attribute("name").Value;

                //ignore categories that are empty and write its value in the folder
                if (folder.Name.ToString().Equals("folder", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With parentPath '' and a top-level folder Sales, fullPath is
                    // "/folders/folder[@name='Sales']". Its subfolder Q1 then gets
                    // "/folders/folder[@name='Sales']/folders/folder[@name='Q1']". GetConcatXPath
                    // quotes the name, or wraps it in concat() when it holds an apostrophe.
                    fullPath = parentPath + "/" + folder.Parent.Name + "/" + folder.Name + "[@name=" + GetConcatXPath(folderName) + "]";
                }
                else
                {
                    // For a child that is not a folder element, the quoted name is appended as its
                    // own step instead of a [@name=...] predicate.
                    fullPath = parentPath + "/" + folder.Parent.Name + "/" + folder.Name + "/" + GetConcatXPath(folderName);
                }
                // Category rows are skipped when getXPathToRoot already recorded the same path as
                // a breadcrumb; this method does not add the path to _addedCategories itself.
                if (isCategoryIncluded(folder, folderName) && !_addedCategories.Contains(fullPath))
                { 
                    DataRow rowValue = _dt.NewRow();
                    rowValue["ParentCategory"] = folderName;
                    rowValue["ParentCategoryFullPath"] = fullPath;
                    // Category rows get a fresh random Guid, so their SmartObjectGuid differs on
                    // every call. Their SmartObjectValue stays empty, unlike breadcrumb rows,
                    // which hold 'BreadCrumbValue'.
                    rowValue["SmartObjectGuid"] = Guid.NewGuid();
                    rowValue["SmartObjectName"] = "";
                    rowValue["SmartObjectDisplayName"] = "";
                    rowValue["SmartObjectDescription"] = "";
                    rowValue["SmartObjectValue"] = "";
                    _dt.Rows.Add(rowValue);
                
                } // end if (isCategoryIncluded(folder, folderName) && !_addedCategories.Contains(fullPath))
                else
                {
                    // Subfolders are handled before this folder's own objects. The recursion also
                    // reassigns and nulls _serviceObjectSmartObjects, which is why the list for
                    // this folder is created only after it returns.
                    if (folder.Element("folders") != null && folder.Element("folders").HasElements)
                    {
                        // recursively get all SmartObjects from inside sub folders
                        getServiceObjectsInFolder(folder.Element("folders"), serviceObjectType, categoryName, server, fullPath, smartObjectsExplorer, smartObjectDefinitionsPublish);

                    } // end recurive definition fetching

                    // get all SmartObjects reference only within current folder node
                    if (folder.Element("objects") != null)
                    {
                        foreach (XElement serviceObjectNode in folder.Element("objects").Elements())
                        {
                            string serviceObjectInFolder = serviceObjectNode.Attribute("name") == null ? "" : serviceObjectNode.Attribute("name").Value;
                            // Duplicate object names within one folder are kept once.
                            if (!smartObjectsInFolder.Contains(serviceObjectInFolder))
                            {
                                smartObjectsInFolder.Add(serviceObjectInFolder);
                            }
                        }
                    }// end if (folder.Element("objects") != null)

                    // A fresh list for this folder; SmartObjects matched in earlier folders were
                    // already written to _dt.
                    _serviceObjectSmartObjects = new List<SmartObjectDefinition>();

                    // exclude all SmartObjects reference only within current folder node
                    foreach (string serviceObjectInFolder in smartObjectsInFolder)
                    {
                        // With a type filter, the first query asks whether any reference to this
                        // service object name, across every method and execution block of every
                        // SmartObject, has a ServiceObjectType whose text equals
                        // serviceObjectType. If so, the second query adds every SmartObject
                        // referencing that name, not only the references of that type.
                        // smartObjectDefinitionsPublish is dereferenced here, so it must be set
                        // whenever a folder holds objects.
                        if (!String.IsNullOrEmpty(serviceObjectType))
                        {
                            // include SmartObject that has the Service Object information
                            if (smartObjectDefinitionsPublish.SmartObjects
                                                             .Cast<SmartObjectDefinition>()
                                                             .SelectMany(smo => smo.Methods.Cast<SmartMethodDefinition>(), (smo, smoMethod) => new { smo, smoMethod })
                                                             .SelectMany(i => i.smoMethod.ExecutionBlocks.Cast<ExecutionBlock>(), (i, executionBlock) => new { i, executionBlock })
                                                             .SelectMany(i => i.executionBlock.ServiceInstance.ServiceObjects.Cast<SourceCode.SmartObjects.Authoring.ServiceObject>(), (i, svObject) => new { i, svObject })
                                                             .Where(i => i.svObject.Name == serviceObjectInFolder)
                                                             .Select(i => i.svObject.ServiceObjectType.ToString())
                                                             .Contains(serviceObjectType))
                            {
                                // The flattening yields one item per reference, so a SmartObject
                                // that references the name from two methods is added twice; the
                                // exclusion check further down keeps it to one row.
                                foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects
                                                                              .Cast<SmartObjectDefinition>()
                                                                              .SelectMany(smo => smo.Methods.Cast<SmartMethodDefinition>(), (smo, smoMethod) => new { smo, smoMethod })
                                                                              .SelectMany(i => i.smoMethod.ExecutionBlocks.Cast<ExecutionBlock>(), (i, executionBlock) => new { i, executionBlock })
                                                                              .SelectMany(i => i.executionBlock.ServiceInstance.ServiceObjects.Cast<SourceCode.SmartObjects.Authoring.ServiceObject>(), (i, svObject) => new { i, svObject })
                                                         .Where(i => i.svObject.Name == serviceObjectInFolder)
                                                         .Select(i => i.i.i.smo))
                                {

                                    _serviceObjectSmartObjects.Add(smartObject);
                                }
                            }
                        }
                        else
                        {
                            // get all the SmartObjects
                            foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects
                                                                         .Cast<SmartObjectDefinition>()
                                                                         .SelectMany(smo => smo.Methods.Cast<SmartMethodDefinition>(), (smo, smoMethod) => new { smo, smoMethod })
                                                                         .SelectMany(i => i.smoMethod.ExecutionBlocks.Cast<ExecutionBlock>(), (i, executionBlock) => new { i, executionBlock })
                                                                         .SelectMany(i => i.executionBlock.ServiceInstance.ServiceObjects.Cast<SourceCode.SmartObjects.Authoring.ServiceObject>(), (i, svObject) => new { i, svObject })
                                                    .Where(i => i.svObject.Name == serviceObjectInFolder)
                                                    .Select(i => i.i.i.smo))
                            {

                                // Same collection without the type test; duplicates are again left
                                // to the exclusion check.
                                _serviceObjectSmartObjects.Add(smartObject);
                            }// end foreach loop from linq query


                        }// end if-else  if (!String.IsNullOrEmpty(serviceObjectType))
                    }// end foreach loop for smartObjectsInFolder

                    foreach (SmartObjectDefinition smartObjectInfo in _serviceObjectSmartObjects)
                    {
                        //Exclude Reference SmartObjects
                        if (!_excludeSmartObjects.Contains(smartObjectInfo.Name))
                        {
                            // Field SmartObjects are skipped without being recorded in
                            // _excludeSmartObjects, and getRootSmartObjects does not test for
                            // them.
                            if (!IsFieldSmartObject(smartObjectInfo))
                            {
                                // The name is recorded before the row is added, so a later folder,
                                // or a repeat of the same SmartObject in this list, cannot add a
                                // second row.
                                _excludeSmartObjects.Add(smartObjectInfo.Name);

                                DataRow row = _dt.NewRow();
                                // SmartObject rows carry empty category columns; only category and
                                // breadcrumb rows fill them.
                                row["ParentCategory"] = "";
                                row["ParentCategoryFullPath"] = "";
                                row["SmartObjectGuid"] = smartObjectInfo.Guid;
                                row["SmartObjectName"] = smartObjectInfo.Name;
                                row["SmartObjectDisplayName"] = smartObjectInfo.Metadata.DisplayName;
                                row["SmartObjectDescription"] = smartObjectInfo.Metadata.Description;
                                row["SmartObjectValue"] = "";
                                _dt.Rows.Add(row);

                            } // end  if (!isFieldSmartObject)
                        } // end if (!excludeSmartObjects.Contains(smoInfo.Name))
                    }// end foreach (SmartObjectDefinition smoInfo in _serviceObjectSmartObjects)

                    // Released once the folder is done; the next folder, or the enclosing
                    // recursion level, creates its own list.
                    _serviceObjectSmartObjects = null;

                } // end else adding smartobjects or added categories

             
            } // end foreach (XElement serviceFolder in serviceFolders.Elements())
        }// end getServiceObjectsInFolder
        
        /// <summary>
        /// A field SmartObject is recognised only by shape: exactly one method, whose name equals
        /// one of the four names tested by the helpers below. The comparison is ordinal and
        /// case-sensitive. Such SmartObjects are left out of folder listings.
        /// </summary>
        private bool IsFieldSmartObject(SmartObjectDefinition smartObjectInfo)
        {
            bool isField = false;
            isField = IsChoiceSmartObject(smartObjectInfo) || IsLookupFieldSmartObject(smartObjectInfo) || IsTaxonomyFieldSmartObject(smartObjectInfo) || IsUserGroupFieldSmartObject(smartObjectInfo);
            return isField;
        }

        // Choice
        private bool IsChoiceSmartObject(SmartObjectDefinition smartObjectInfo)
        {
            bool isChoice = false;
            // The count test runs first, so Methods[0] is read only when exactly one method
            // exists. A SmartObject with a second method is never counted as a choice field.
            isChoice = smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "GetFieldMetaData");
            return isChoice;
        }

        // Lookup
        private bool IsLookupFieldSmartObject(SmartObjectDefinition smartObjectInfo)
        {
            bool isLookup = false;
            isLookup = smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "GetLookupItems");
            return isLookup;
        }

        //Managed Metadata ("Taxonomy")
        private bool IsTaxonomyFieldSmartObject(SmartObjectDefinition smartObjectInfo)
        {
            bool isTaxonomy = false;
            isTaxonomy = smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "GetAllChildTermsInTermSet");
            return isTaxonomy;
        }

        //People ("User/Group")
        private bool IsUserGroupFieldSmartObject(SmartObjectDefinition smartObjectInfo)
        {
            bool isUserGroup = false;
            isUserGroup = smartObjectInfo.Methods.Count == 1 && StringComparer.Ordinal.Equals(smartObjectInfo.Methods[0].Name, "Search");
            return isUserGroup;
        }

        //Service root smartobject that is the root smartobject
        public void getRootSmartObjects(SourceCode.SmartObjects.Management.SmartObjectExplorer smartObjectsExplorer, string serviceObjectName, SourceCode.SmartObjects.Management.SmartObjectManagementServer server)
        {
           
           // Flat listing of the instance's SmartObjects into _dt, skipping any name already in
           // _excludeSmartObjects; it does not add to that list itself. With a non-empty
           // serviceObjectName it filters like ExecuteGetSmartObjects, one definition call per
           // SmartObject. Both calls in this class pass an empty string, so every remaining
           // SmartObject is added with empty category columns.
           foreach (SourceCode.SmartObjects.Management.SmartObjectInfo smartObjectInfo in smartObjectsExplorer.SmartObjects)
           {
               if (!_excludeSmartObjects.Contains(smartObjectInfo.Name))
               {
               
                if (!String.IsNullOrEmpty(serviceObjectName))
                    {
                        // get details of Service Object for SmartObject

                        XElement smartObject = XElement.Parse(server.GetSmartObjectDefinition(smartObjectInfo.Name));


                        // Only the first object element in document order is compared; a
                        // definition without one makes .Attribute throw.
                        if (smartObject.XPathSelectElement("methods/method/serviceinstances/serviceinstance/objects/object").Attribute("type").Value.ToString().Equals(serviceObjectName))
                        {
                            DataRow row = _dt.NewRow();
                            row["ParentCategory"] = "";
                            row["ParentCategoryFullPath"] = "";
                            row["SmartObjectGuid"] = smartObjectInfo.Guid;
                            row["SmartObjectName"] = smartObjectInfo.Name;
                            row["SmartObjectDisplayName"] = smartObjectInfo.Metadata.DisplayName;
                            row["SmartObjectDescription"] = smartObjectInfo.Metadata.Description;
                            row["SmartObjectValue"] = "";
                            _dt.Rows.Add(row);
                        }

                    }// end if (serviceObjectName != null)
                    else
                    {

                        DataRow row = _dt.NewRow();
                        row["ParentCategory"] = "";
                        row["ParentCategoryFullPath"] = "";
                        row["SmartObjectGuid"] = smartObjectInfo.Guid;
                        row["SmartObjectName"] = smartObjectInfo.Name;
                        row["SmartObjectDisplayName"] = smartObjectInfo.Metadata.DisplayName;
                        row["SmartObjectDescription"] = smartObjectInfo.Metadata.Description;
                        row["SmartObjectValue"] = "";

                        _dt.Rows.Add(row);
                         }
                  }
          }// end foreach (SmartObjectInfo smartObjectInfo in smartObjectsExplorer.SmartObjects)
    
            // Clears the parameter only; the caller's explorer reference is unaffected.
            smartObjectsExplorer = null;
        }

        /// <summary>
        /// A folder counts as a breadcrumb category when a child of its metadata/service element
        /// has a name attribute equal, ignoring case, to IncludeForSmartWizardBreadCrumbControl,
        /// and text that bool.TryParse reads as true. Text 'True' includes the folder; 'yes' or an
        /// empty value does not. A folder without metadata/service is never included.
        /// </summary>
        public bool isCategoryIncluded(XElement folder, string folderName)
        {
            bool includeCategoryForBreadCrumb = false;
            if (folder.Element("metadata") != null && folder.Element("metadata").Element("service") != null)
            {
                foreach (XElement ele in folder.Element("metadata").Element("service").Elements())
                {
                    if ((ele.Attribute("name") == null ? "" : ele.Attribute("name").Value).Equals("IncludeForSmartWizardBreadCrumbControl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bool include = false;
                        bool.TryParse(ele.Value, out include);
                        if (include)
                        {
                            includeCategoryForBreadCrumb = true;
                        }
                    }
                }
            }

            return includeCategoryForBreadCrumb;
        }

       /// <summary>
       /// Applies the mode produced by the wildcard parsing in the method listings: STARTSWITH,
       /// ENDSWITH or CONTAINS, matched case-insensitively against methodName. Any other mode,
       /// including 'None', lets every name through. Mode 'StartsWith' with filterMethodName 'get'
       /// accepts 'GetList' and rejects 'ListGet'.
       /// </summary>
       public bool  canAddValue(string methodName, string filterType, string filterMethodName)
        {
            switch (filterType.ToUpperInvariant())
            {
                case "STARTSWITH":
                    {

                        if (methodName.StartsWith(filterMethodName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }                        
                    }
                case "ENDSWITH":
                    {
                        if (methodName.EndsWith(filterMethodName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }                       
                    }
                case "CONTAINS":
                    {
                        // Contains is made case-insensitive by upper-casing both sides with the
                        // invariant culture.
                        if (methodName.ToUpperInvariant().Contains(filterMethodName.ToUpperInvariant()))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }                        
                    }
                default:
                    return true;                    
            }
        }

       /// <summary>
       /// Maps a SmartObject property type name to the .NET type name written into the DotNetType
       /// element, ignoring case through ToLower. number and autonumber map to System.Int64,
       /// decimal to System.Decimal, datetime to System.DateTime and yesno to System.Boolean. Every
       /// other listed or unknown type maps to System.String.
       /// </summary>
       internal string GetDotNetType(string SOType)
       {
           string propDotNetType = "System.String"; // Default to string for safe return

           switch (SOType.ToLower())
           {
               case "text":
                   propDotNetType = "System.String";
                   break;
               case "number":
                   propDotNetType = "System.Int64";
                   break;
               case "autonumber":
                   propDotNetType = "System.Int64";
                   break;
               case "autoguid":
                   propDotNetType = "System.String";
                   break;
               case "guid":
                   propDotNetType = "System.String";
                   break;
               case "decimal":
                   propDotNetType = "System.Decimal";
                   break;
               case "memo":
                   propDotNetType = "System.String";
                   break;
               case "datetime":
                   propDotNetType = "System.DateTime";
                   break;
               case "hyperlink":
                   propDotNetType = "System.String";
                   break;
               case "file":
                   propDotNetType = "System.String";
                   break;
               case "image":
                   propDotNetType = "System.String";
                   break;
               case "multivalue":
                   propDotNetType = "System.String";
                   break;
               case "yesno":
                   propDotNetType = "System.Boolean";
                   break;
           }
           return propDotNetType;
       }

       /// <summary>
       /// Walks upward from the given element until a servicefolder element or the top. A folder on
       /// the way qualifies when it is flagged for the breadcrumb control and sits below another
       /// named folder. Its path is built by recursing into the grandparent, which may add rows for
       /// qualifying ancestors too. The method returns as soon as it records a path not yet in
       /// _addedCategories and adds a breadcrumb row; with no qualifying folder the result is
       /// empty.
       /// </summary>
       public string getXPathToRoot(XElement selectedElement)
        {
            string XPath = string.Empty;

            for (XElement currentElement = selectedElement; currentElement != null; currentElement = currentElement.Parent)
            {
                string currentCategory = currentElement.Attribute("name") == null ? "" : currentElement.Attribute("name").Value;
                if (currentElement.Name.LocalName == "servicefolder")
                {
                    break;
                }
                else if (currentElement.Name.LocalName == "folder" && isCategoryIncluded(currentElement, currentCategory))
                {
                    // Parent.Parent is the enclosing folder, since folders sit inside a 'folders'
                    // element; a folder with fewer than two ancestors makes this line throw.
                    string parentCategory = currentElement.Parent.Parent.Attribute("name") == null ? "" : currentElement.Parent.Parent.Attribute("name").Value;

                    if (!String.IsNullOrEmpty(parentCategory) && currentElement.Parent.Parent.Name.LocalName != "servicefolder")
                    {
                        // Builds the grandparent's own path, adding the grandparent step unless
                        // that path already ends with it, then this category's step. Example:
                        // folder B (included) sits inside folder A, and A sits in the folders
                        // element of the servicefolder node. This gives
                        // "/folders/folder[@name='A']/folders/folder[@name='B']". A's own lookup
                        // adds nothing, because A's grandparent is the servicefolder node.
                        string rootXPath = getXPathToRoot(currentElement.Parent.Parent);
                        string parentStep = string.Format("/folders/folder[@name={0}]", GetConcatXPath(parentCategory));
                        if (!rootXPath.EndsWith(parentStep, StringComparison.Ordinal))
                        {
                            rootXPath += parentStep;
                        }
                        XPath = rootXPath + string.Format("/folders/folder[@name={0}]", GetConcatXPath(currentCategory)) + XPath;

                        // A path already recorded adds no second row. The loop then keeps
                        // climbing, with XPath kept as a suffix for any higher qualifying folder.
                        if (!_addedCategories.Contains(XPath))
                        {
                            _addedCategories.Add(XPath);

                            DataRow rowValue = _dt.NewRow();
                            rowValue["ParentCategory"] = currentCategory;
                            rowValue["ParentCategoryFullPath"] = XPath;
                            rowValue["SmartObjectGuid"] = Guid.NewGuid();
                            rowValue["SmartObjectName"] = "";
                            rowValue["SmartObjectDisplayName"] = "";
                            rowValue["SmartObjectDescription"] = "";
                            // 'BreadCrumbValue' marks breadcrumb rows, setting them apart from the
                            // category rows of getServiceObjectsInFolder, whose SmartObjectValue
                            // is empty.
                            rowValue["SmartObjectValue"] = "BreadCrumbValue";
                            _dt.Rows.Add(rowValue);

                            return XPath;
                        }
                    }
                }
            }

            return XPath;

        }

        /// <summary>
        /// Turns a name into an XPath string literal. Without an apostrophe it is simply quoted:
        /// Sales gives 'Sales'. With one, it is split on apostrophes and rejoined through concat
        /// with a double-quoted apostrophe between the parts: O'Neil gives concat('O',"'",'Neil').
        /// Null or empty input comes back unchanged, without quotes.
        /// </summary>
        private string GetConcatXPath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (value.Contains("'"))
            {
                List<string> parts = new List<string>();
                foreach (string item in value.Split("'".ToArray()))
                {
                    parts.Add("'" + item + "'");
                    parts.Add("\"'\"");
                }
                parts.RemoveAt(parts.Count - 1);
                string concatString = string.Join(",", parts.ToArray());
                return "concat(" + concatString + ")";
            }
            else
            {
                value = "'" + value + "'";
                return value;
            }

        }

        // To get all Unique Id property names first else if it returns 0, make a check if the returnOnlyKeys is true then return the parameteres list
        private List<string> GetPropertyNames(SmartObject smartObject, string methodName, bool isReturnProperties, string compareMethodName)
        {
            // Collects key property names for one method. A property counts when one of its
            // service elements is named uniqueid, in any case, with a true value. When
            // compareMethodName is given, two more kinds count: a property required on methodName
            // and present in compareMethodName's properties, and a required parameter of
            // methodName present in compareMethodName's parameters. With an empty
            // compareMethodName, only the uniqueid test adds names. No name is added twice.
            List<string> keyProperties = new List<string>();
            PropertyReferenceCollection methodKeyArguments = null;
            SmartParameterCollection methodParameterArguments = null;
            PropertyReferenceCollection methodArguments = null;
            SmartParameterCollection compareMethodParameterArguments = null;
            PropertyReferenceCollection compareMethodKeyArguments = null;

                // get all uniqueids for methodName
                if (smartObject.ListMethods.Contains(methodName))
                {
                    // ListMethods is checked before Methods; an unknown name throws.
                    methodArguments = isReturnProperties ? smartObject.ListMethods[methodName].ReturnProperties : smartObject.ListMethods[methodName].InputProperties;
                    methodKeyArguments = smartObject.ListMethods[methodName].RequiredProperties;
                    methodParameterArguments = smartObject.ListMethods[methodName].Parameters; 
                }
                else if (smartObject.Methods.Contains(methodName))
                {
                    methodArguments = isReturnProperties ? smartObject.Methods[methodName].ReturnProperties : smartObject.Methods[methodName].InputProperties;
                    methodKeyArguments = smartObject.Methods[methodName].RequiredProperties;
                    methodParameterArguments = smartObject.Methods[methodName].Parameters;
                }
                else
                {
                    throw new System.Exception(String.Format(Resource.error_MethodDoesNotExistOnSmartObject, methodName, smartObject.Metadata.DisplayName));
                }


                // fetch Default Load method parameters to compare for uniqueId, smartobjectexplorer needs this to fetch Linked property items
                if (!string.IsNullOrEmpty(compareMethodName))
                {
                    if (smartObject.ListMethods.Contains(compareMethodName))
                    {
                        // For the comparison method, its input or return properties, chosen by
                        // isReturnProperties, are what the later membership test uses, not its
                        // required properties.
                        compareMethodKeyArguments = isReturnProperties ? smartObject.ListMethods[compareMethodName].ReturnProperties : smartObject.ListMethods[compareMethodName].InputProperties;
                        compareMethodParameterArguments = smartObject.ListMethods[compareMethodName].Parameters;
                    }
                    else if (smartObject.Methods.Contains(compareMethodName))
                    {
                        compareMethodKeyArguments = isReturnProperties ? smartObject.Methods[compareMethodName].ReturnProperties : smartObject.Methods[compareMethodName].InputProperties;
                        compareMethodParameterArguments = smartObject.Methods[compareMethodName].Parameters;
                    }
                    else
                    {
                        throw new System.Exception(String.Format(Resource.error_MethodDoesNotExistOnSmartObject, methodName, smartObject.Metadata.DisplayName));
                    }        
                } // end if (!string.IsNullOrEmpty(compareMethodName))

                if (methodArguments != null)
                {

                    foreach (SmartProperty property in methodArguments)
                    {
                        foreach (ServiceElement properyMetdata in property.Metadata.ServiceElements)
                        {
                            if (!string.IsNullOrEmpty(properyMetdata.Name) && properyMetdata.Name.ToLowerInvariant().Equals("uniqueid") && !string.IsNullOrEmpty(properyMetdata.Value))
                            {
                                bool isUniqueIdProperty = false;

                                try
                                {
                                    // The uniqueid value may be XML or plain text. '<v>true</v>'
                                    // parses and its inner text is compared. Plain 'true' is not
                                    // XML, so Parse throws and the catch compares the raw text
                                    // instead. Either way the comparison ignores case.
                                    if (XElement.Parse(properyMetdata.Value).Value.ToLowerInvariant().Equals("true"))
                                    {
                                        isUniqueIdProperty = true;
                                    }
                                }
                                catch (Exception)
                                {
                                    if (properyMetdata.Value.ToLowerInvariant().Equals("true"))
                                    {
                                        isUniqueIdProperty = true;
                                    }
                                }

                                if (isUniqueIdProperty && !keyProperties.Contains(property.Name))
                                {
                                        keyProperties.Add(property.Name);
                                }
                            }// end if (!string.IsNullOrEmpty(properyMetdata.Name) && properyMetdata.Name == "uniqueid")
                        }

                        // The required check uses the property name, while membership in the
                        // comparison set is tested with the SmartProperty object itself.
                        if (methodKeyArguments != null && methodKeyArguments.Contains(property.Name) && !keyProperties.Contains(property.Name) && compareMethodKeyArguments != null && compareMethodKeyArguments.Contains(property)){

                            keyProperties.Add(property.Name);
                        } // end if (methodKeyArguments != null && methodKeyArguments.Contains(property.Name) && !keyProperties.Contains(property.Name))

                    }// end foreach
                
                    foreach (SmartParameter param in methodParameterArguments)
                { 
                    // A parameter is added only when it is required and also present in the
                    // comparison method's parameters.
                    if (param.IsRequired && !keyProperties.Contains(param.Name) && compareMethodParameterArguments != null && compareMethodParameterArguments.Contains(param))
                    {
                        keyProperties.Add(param.Name);
                    }
                    }// end foreach (SmartParameter param in methodParameterArguments)
                }// end if (methodArguments != null)


            return keyProperties;
        } // end if GetPropertyNames

        #endregion

        /// <summary>
        /// Small client API class exposing one remote call, used by ExecuteDoesSmartObjectExist to
        /// fetch a SmartObject definition as raw XML text. CreateConnection and Connection come
        /// from BaseAPI, as the using block in that method shows.
        /// </summary>
        private class SmartObjectServiceFunctionsMethods : SourceCode.Hosting.Client.BaseAPI.BaseAPI
        {
            /// <summary>
            /// Server type addressed by RemoteSessionCall; the call below names its
            /// GetSmartObjectDefinition operation.
            /// </summary>
            const string SERVERQUALIFIEDNAME = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";

            public string GetSmartObjectDefinition(string smartObjectName)
            {
                // The result is cast to string, so a non-string answer would throw
                // InvalidCastException, while null passes through as null.
                return (string)RemoteSessionCall(SERVERQUALIFIEDNAME, "GetSmartObjectDefinition", new object[] { smartObjectName });
            }
        }// end of private class

    }
}
