/*
 * Publishes SmartObject definitions to a SmartObject server, checks whether a SmartObject system
 * name is already taken, looks up an existing SmartObject inside a top-level category, and
 * rewrites the XML mappings and parameters of definitions. Each public method that talks to the
 * server first calls GetHostServer to load the server connection string into the static builder.
 * It then opens the management connection, and the category connection where needed, and closes
 * them in a finally block. ChangeXmlMappings, GenerateSerializationObjects and
 * SetPropertiesAsParams work only on the in-memory definitions: smart methods, then execution
 * blocks, then service objects, then their properties or method parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel;

using SourceCode.SmartObjects.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Design.Serialization;
using SourceCode.Framework.Design.Serialization.Xml;
using SourceCode.SmartObjects.Management;
using SourceCode.Categories.Client;

using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.Hosting.Client.BaseAPI;



namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers
{
    //geared to xml only types
    public class SmartObjectHelper
    {
        /// <summary>
        /// A single management client per helper instance; its connection is opened and closed
        /// again inside each server call rather than held open between calls.
        /// </summary>
        private SourceCode.SmartObjects.Management.SmartObjectManagementServer SO_ManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
        private SourceCode.Categories.Client.CategoryServer _categoryServer = new SourceCode.Categories.Client.CategoryServer();
        private static String _connectionString = string.Empty;
        /// <summary>
        /// Static, so every SmartObjectHelper instance shares one connection string; each server
        /// call overwrites it through GetHostServer before connecting.
        /// </summary>
        private static SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder _smartObjectServerConnectionBuilder = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
        /// <summary>
        /// Service element name that GenerateSerializationObjects looks for in XML property and
        /// parameter metadata; that element's value is read as a service object name.
        /// </summary>
        public const String _serviceObjectServiceElementName = "serviceobject";
        
        #region Constructor
        #endregion Constructor

        #region Public Methods

        #region Publish
        //Publish SmartObject to Server 
        public Boolean PublishSmartObject(SmartObjectDefinition sodef)
        {
            Boolean returnstatus = false;
            try
            {  
                // Delegates to the category overload using the registry's default category, so
                // connection handling and the "Default" fallback happen there.
                returnstatus = PublishSmartObject(sodef, Registry.DefaultSmartObjectCategory());
            }
            catch(Exception exc)
            {
                throw exc;
            }

            return returnstatus;
        }

        //Publish SmartObject to Server with Category
        public Boolean PublishSmartObject(SmartObjectDefinition sodef, String category)
        {
            // The method either returns true or throws; the rethrow means a false result is never
            // returned.
            Boolean returnstatus = false;
            try
            {
                // Must run before connecting, because SOManagementServerConnect opens the
                // connection with the builder's connection string.
                GetHostServer();
                SOManagementServerConnect();
                // A null or empty category falls back to "Default"; for example, category ""
                // publishes the definition under "Default".
                SO_ManagementServer.PublishSmartObjectFromLocal(sodef.ToXml(),String.IsNullOrEmpty(category) ? "Default" : category);
                returnstatus = true;
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                SOManagementServiceCloseConnection();
            }

            return returnstatus;
        }

        //Publish SmartObject to Server with GUID guid and Category
        public Boolean PublishSmartObject(SmartObjectDefinition sodef, System.Guid SmartObjectGUID, String Category)
        {
            Boolean returnstatus = false;
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                // Unlike the two-argument overload, Category is passed through unchanged with no
                // "Default" fallback.
                SO_ManagementServer.PublishSmartObjectFromLocal(sodef.ToXml(), SmartObjectGUID, Category);
                returnstatus = true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                SOManagementServiceCloseConnection();
            }

            return returnstatus;
        }

        //Publish Multiple SmartObjects to Server 
        public Boolean PublishSmartObjects(SmartObjectDefinitionsPublish smartObjectDefinitionsPublish)
        {
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                // All definitions are serialized into one publish XML and sent in a single call;
                // the method returns true or lets the exception propagate.
                SO_ManagementServer.PublishSmartObjects(smartObjectDefinitionsPublish.ToPublishXml());
                return true;
            }
            finally
            {
                // The connection is closed in finally, whether the publish succeeds or throws.
                SOManagementServiceCloseConnection();
            }
        }

        #endregion Publish
        /// <summary>
        /// Sets every XML mapping in the definition to xmlMappingType, and gives the smart
        /// parameter or property that each mapping targets the type propertyDefinitionType.
        /// </summary>
        public static void ChangeXmlMappings(SmartObjectDefinition smartObject, XmlMappingType xmlMappingType, PropertyDefinitionType propertyDefinitionType)
        {
            // Pairs each owning smart method with every mapping found on its service objects' XML
            // properties and on their methods' XML parameters. Union drops pairs that compare
            // equal member by member, so a pair reached twice is visited only once.
            var mappings = smartObject.Methods
                .OfType<SmartMethodDefinition>()
                .SelectMany(m => m.ExecutionBlocks.OfType<ExecutionBlock>(), (m, e) => new { m, e })
                .SelectMany(d => d.e.ServiceInstance.ServiceObjects.OfType<ServiceObject>(), (d, s) => new { d, s })
                    .SelectMany(d => d.s.Properties.OfType<XmlServiceObjectProperty>(), (d, p) => new { d, p })
                        .SelectMany(d => d.p.Mappings.OfType<Mapping>(), (d, map) => new { Method = d.d.d.m, Mapping = map })
                .Union(smartObject.Methods
                        .OfType<SmartMethodDefinition>()
                        .SelectMany(m => m.ExecutionBlocks.OfType<ExecutionBlock>(), (m, e) => new { m, e })
                        .SelectMany(d => d.e.ServiceInstance.ServiceObjects.OfType<ServiceObject>(), (d, s) => new { d, s })
                        .SelectMany(d => d.s.Methods.OfType<ServiceObjectMethod>(), (d, sm) => new { d, sm })
                        .SelectMany(d => d.sm.Parameters.OfType<XmlServiceObjectMethodParameter>(), (d, p) => new { d, p })
                        .SelectMany(d => d.p.Mappings.OfType<Mapping>(), (d, map) => new { Method = d.d.d.d.m, Mapping = map }));


            foreach(var map in mappings)
            {
                // Every collected mapping gets the new mapping type, whatever its target kind.
                map.Mapping.XmlMappingType = xmlMappingType;
                switch(map.Mapping.MappingType)
                {
                    // A parameter mapping retypes the smart method's parameter of the same name;
                    // for example, a mapping named "OrderXml" sets
                    // method.Parameters["OrderXml"].Type. A name not found on the method is
                    // skipped.
                    case PropertyMappingType.Parameter:
                        if (map.Method.Parameters.ContainsName(map.Mapping.Name))
                        {
                            map.Method.Parameters[map.Mapping.Name].Type = propertyDefinitionType;
                        }
                        break;
                    // A property mapping retypes the property of that name on the method's owning
                    // definition. Mapping types other than these two only receive the new
                    // XmlMappingType.
                    case PropertyMappingType.Property:
                        if(map.Method.SmartObjectDefinition.Properties.ContainsName(map.Mapping.Name))
                        {
                            map.Method.SmartObjectDefinition.Properties[map.Mapping.Name].Type = propertyDefinitionType;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// An iterator, so nothing is read or created until the result is enumerated, and each
        /// enumeration builds fresh definitions.
        /// </summary>
        public static IEnumerable<SmartObjectDefinition> GenerateSerializationObjects(SmartObjectDefinition smartObject, ServiceInstance serviceInstance, string category)
        {
            ServiceHelper serviceHelper = new ServiceHelper();
            SmartObjectHelper smartObjectHelper = new SmartObjectHelper();

            // Collects the values of "serviceobject" service elements from XML property metadata
            // and XML method parameter metadata. Union on strings removes duplicate names, so at
            // most one definition is yielded per name.
            foreach (var serviceObjectName in smartObject.Methods.OfType<SmartMethodDefinition>()
                                                            .SelectMany(m => m.ExecutionBlocks.OfType<ExecutionBlock>(), (m, e) => new { m, e })
                                                            .SelectMany(d => d.e.ServiceInstance.ServiceObjects.OfType<ServiceObject>(), (d, s) => new { d, s })
                                                            .SelectMany(d => d.s.Properties.OfType<XmlServiceObjectProperty>(), (d, p) => new { d, p })
                                                            .SelectMany(d => d.p.Metadata.ServiceElements.OfType<ServiceElementDefinition>(), (d, se) => new { d, se})
                                                            .Where(d => d.se.Name == _serviceObjectServiceElementName).Select(d => d.se.Value)
                                                .Union(smartObject.Methods.OfType<SmartMethodDefinition>()
                                                            .SelectMany(m => m.ExecutionBlocks.OfType<ExecutionBlock>(), (m, e) => new { m, e })
                                                            .SelectMany(d => d.e.ServiceInstance.ServiceObjects.OfType<ServiceObject>(), (d, s) => new { d, s })
                                                            .SelectMany(d => d.s.Methods.OfType<ServiceObjectMethod>(), (d, sm) => new { d, sm })
                                                            .SelectMany(d => d.sm.Parameters.OfType<XmlServiceObjectMethodParameter>(), (d, p) => new { d, p })
                                                            .SelectMany(d => d.p.Metadata.ServiceElements.OfType<ServiceElementDefinition>(), (d, se) => new { d, se })
                                                            .Where(d => d.se.Name == _serviceObjectServiceElementName).Select(d => d.se.Value)))
             {
                 // Names that the supplied service instance does not contain are skipped without
                 // error.
                 if (serviceInstance.ServiceObjects.ContainsName(serviceObjectName))
                 {
                     // Builds a separate definition from the matching service object in
                     // serviceInstance, not from the one inside smartObject.
                     SmartObjectDefinition newSmartObject = SmartObjectDefinition.Create(serviceInstance.ServiceObjects[serviceObjectName]);
                     newSmartObject.DeploymentCategory = category;

                     yield return newSmartObject;
                 }
             }
        }

        //Adds the Service Object properties as Smart Object Properties and Makes them as Service Object Parameter mapped
        public void SetPropertiesAsParams(ServiceObject svo, SmartObjectDefinition sodef)
        {
            try
            {
                foreach (SmartMethodDefinition smartMethod in sodef.Methods)
                {
                    foreach (ExecutionBlock eblock in smartMethod.ExecutionBlocks)
                    {
                        // Only the first service object of each execution block is walked; any
                        // further service objects in the block are ignored.
                        foreach (ServiceObjectMethod serviceObjectMethod in eblock.ServiceInstance.ServiceObjects[0].Methods)
                        {
                            // The array only supplies names by position; each parameter is then
                            // looked up by name in the live collection.
                            ServiceObjectMethodParameter[] paramArray = serviceObjectMethod.Parameters.ToArray();
                            for (int i = 0; i < serviceObjectMethod.Parameters.Count; i++)
                            {
                                SmartPropertyDefinition propDef = new SmartPropertyDefinition();

                                ServiceObjectMethodParameter param = serviceObjectMethod.Parameters[paramArray[i].Name];

                                // The existence check uses both the bare parameter name and the
                                // method_parameter name given to a new property; for example
                                // parameter "Id" on method "Load" becomes property "Load_Id".
                                string propName = serviceObjectMethod.Name + "_" + param.Name;
                                if (!sodef.Properties.ContainsName(param.Name) && !sodef.Properties.ContainsName(propName))
                                {
                                    propDef.Name = propName;
                                    propDef.Metadata.DisplayName = serviceObjectMethod.DisplayName + " " + param.Metadata.DisplayName;
                                    propDef.Metadata.Description = param.Metadata.Description;
                                    propDef.Type = param.Type;

                                    // The service parameter is now fed by a property, so the smart
                                    // method parameter with the same name is removed.
                                    smartMethod.Parameters.Remove(smartMethod.Parameters[param.Name]);
                                    sodef.Properties.Add(propDef);
                                }
                                else
                                {
                                    // Reuses an existing property, preferring the bare parameter
                                    // name over the method_parameter name when both exist.
                                    propDef = sodef.Properties.ContainsName(param.Name) ? sodef.Properties[param.Name] : sodef.Properties[propName];
                                }
                                // Clears the block's current mapping for this parameter so that
                                // the property mapping below replaces it.
                                eblock.ClearParameterMapping(param.Name);
                                // Resolves the method and parameter on svo by name, so svo must
                                // contain a method and parameter with the same names as the
                                // block's first service object.
                                sodef.MapParameter(propDef, svo.Methods[serviceObjectMethod.Name].Parameters[param.Name], eblock.Name, smartMethod.Name);
                            }
                        }
                    }
                }
                
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Changes the definition passed in: Name becomes the system name derived from the display
        /// name, and DisplayName is then set back to its original value.
        /// </summary>
        public Boolean isNewSmartObject(SmartObjectDefinition newso)
        {
            Boolean returnvalue = true;
            String displayName = newso.DisplayName;
            String systemName = SmartObjectDefinition.GetNameFromDisplay(displayName);

            newso.Name = "dummy";
            newso.Name = systemName;
            newso.DisplayName = displayName;
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                // An existing SmartObject with this system name means the name is taken.
                if (SO_ManagementServer.GetSmartObjects(new String[] { systemName }, false).SmartObjects.Count != 0) 
                {
                    returnvalue = false;
                }
            }
            catch (Exception)
            {
                // Any failure, including a failed connection, returns false, so callers treat the
                // name as already in use.
                returnvalue = false;
            }
            finally
            {
                SOManagementServiceCloseConnection();
            }
            return returnvalue;
        }

        /// <summary>
        /// Same check as the definition overload, starting from a display name and changing
        /// nothing.
        /// </summary>
        public Boolean isNewSmartObject(String DisplayName)
        {
            Boolean returnvalue = true;
            String systemName = SmartObjectDefinition.GetNameFromDisplay(DisplayName);
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                if (SO_ManagementServer.GetSmartObjects(new String[] { systemName }, false).SmartObjects.Count != 0)
                {
                    returnvalue = false;
                }
            }
            catch (Exception)
            {
                returnvalue = false;
            }
            finally
            {
                SOManagementServiceCloseConnection();
            }
            return returnvalue;
        }

        /// <summary>
        /// Returns the SmartObject info only when a SmartObject named systemname exists on the
        /// server and also sits in a top-level category named category. Both name matches ignore
        /// case.
        /// </summary>
        public SmartObjectInfo GetExistingSmartObject(String systemname, String category)
        {
            SmartObjectInfo returnSO = null;
            try
            {
                GetHostServer();
                SOManagementServerConnect();
                // The category lookup only runs once the name exists; otherwise the method returns
                // null without connecting to the category server.
                if (SO_ManagementServer.GetSmartObjects(new String[] { systemname }, false).SmartObjects.Count != 0) 
                {
                    // we have SO existing in DB
                    // check if GUID found is for SO and not any other category item

                    CategoryServerConnect();
                    CategoryExplorer tcat = _categoryServer.GetCategoryExplorer(1, true, category); // 1 is Default Top Level category id 
                    foreach (Category cat in tcat.Categories)
                    {
                        // Only direct children of category 1 are matched, so a same-named category
                        // nested deeper is not considered.
                        if (cat.Name.ToLower() == category.ToLower() && cat.ParentCatId == 1)
                        {
                            foreach (CategoryData catdata in cat.DataList)
                            {
                                // Category data of other types is skipped; each SmartObject entry
                                // is loaded from the server to compare names.
                                if (catdata.DataType == CategoryServer.dataType.SmartObject)
                                {
                                    // got a SmartObject in this category, check whether it is the one searched for
                                    String Definition = SO_ManagementServer.GetSmartObjectDefinition(false, new Guid(catdata.Data));
                                    SmartObjectInfo soinfo = SO_ManagementServer.GetSmartObjectInfo(Definition);
                                    if (soinfo.Name.ToLower() == systemname.ToLower())
                                    {
                                        //found the SmartObject In Service Object Category
                                        returnSO = soinfo;
                                        // Only the inner data loop is left; other categories are
                                        // still scanned, and a later match replaces returnSO.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // errors are ignored, null is returned
            }
            finally
            {
                SOManagementServiceCloseConnection();
                // Closing both is harmless even when the category server was never opened, because
                // each close checks the connection first.
                CategoryServerCloseConnection();
            }
            
            return returnSO;
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Re-creates the client if it is null, creates a connection if there is none, and opens it
        /// only when it is closed, so calling it twice does no harm.
        /// </summary>
        private void SOManagementServerConnect()
        {

            if (SO_ManagementServer == null)
                SO_ManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
            if (SO_ManagementServer.Connection == null)
                SO_ManagementServer.CreateConnection();
            if (!SO_ManagementServer.Connection.IsConnected)
                SO_ManagementServer.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
        }

        /// <summary>
        /// Closes only an existing, open connection, so it can run in finally even when connecting
        /// failed.
        /// </summary>
        private void SOManagementServiceCloseConnection()
        {
            
            if (SO_ManagementServer != null && SO_ManagementServer.Connection != null && SO_ManagementServer.Connection.IsConnected)
                SO_ManagementServer.Connection.Close();
        }

        /// <summary>
        /// Follows the same re-create, create and open pattern, using the same connection string as
        /// the management server.
        /// </summary>
        private void CategoryServerConnect()
        {

            if (_categoryServer == null)
                _categoryServer = new SourceCode.Categories.Client.CategoryServer();
            if (_categoryServer.Connection == null)
                _categoryServer.CreateConnection();
            if (!_categoryServer.Connection.IsConnected)
                _categoryServer.Connection.Open(_smartObjectServerConnectionBuilder.ConnectionString);
        }

        private void CategoryServerCloseConnection()
        {

            if (_categoryServer != null && _categoryServer.Connection != null && _categoryServer.Connection.IsConnected)
                _categoryServer.Connection.Close();
        }

        /// <summary>
        /// Reads the SmartObject server setting again on every call and stores it in the shared
        /// static builder, replacing the previous value.
        /// </summary>
        private void GetHostServer()
        {
            EnviromentInfo bestpractices = new EnviromentInfo();
            string smoServer = bestpractices.GetSmartObjectServer();
            _smartObjectServerConnectionBuilder.ConnectionString = smoServer;
        }

        #endregion Private Methods

    }
}
