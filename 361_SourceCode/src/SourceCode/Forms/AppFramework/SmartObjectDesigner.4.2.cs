/*
 * Edits the service mappings of a SmartObject definition's methods in two ways: it clears mappings
 * that refer to a given name, and it builds mappings from an XML description. MapServiceMethod
 * handles each Svc node in turn. It resolves the service object and method through
 * _managementServer and maps that method onto the SmartObject method to get an execution block
 * identifier. It then hands each Prop and Param node to MapProperty or MapParameter with that
 * identifier, and finally writes the identifier back onto the Svc node. The two delete methods
 * change nothing beyond clearing mappings in place.
 */
using System;
using System.Configuration;
using System.Web;
using System.Xml.XPath;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Security.Claims.Web;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Xml;
using MethodType=SourceCode.SmartObjects.Authoring.MethodType;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// For every execution block of the method, only the first service object and that object's
        /// first method are examined. Properties and method parameters are walked by index from
        /// last to first.
        /// </summary>
        private void DeleteParamFromSO(string propertyName, SmartObjects.Authoring.SmartMethodDefinition method)
        {
            foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
            {
                for (int i = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
                {
                    // A property matches only if it has a Map with a non-null Name, the Map's type
                    // is Parameter, and the Name equals propertyName exactly, with case counting.
                    // Both the property's own mapping and the block's record of it are cleared.
                    if (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null && execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name != null && execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.MappingType == PropertyMappingType.Parameter && propertyName == execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name)
                    {
                        execBlock.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
                        execBlock.ClearPropertyMapping(propertyName);
                    }
                    else if (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null && execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty != null)
                    {
                        // Properties of XML type carry their own nested mapping list. The first
                        // nested Parameter mapping with the same name triggers ClearMapping by
                        // name, and the loop stops there.
                        for (int j = 0; j < execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings.Count; j++)
                        {
                            if (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].MappingType == PropertyMappingType.Parameter && execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].Name == propertyName)
                            {
                                execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.ClearMapping(propertyName);
                                break;
                            }
                        }
                    }
                }
                // Method parameters get the same exact-name Parameter check as properties. There
                // is no nested XML case for them.
                for (int i = execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count - 1; i >= 0; i--)
                {
                    if (execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map != null && execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name != null && execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.MappingType == PropertyMappingType.Parameter && propertyName == execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name)
                    {
                        execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].ClearMapping();
                        execBlock.ClearParameterMapping(propertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on execution blocks that map the extended object itself. That means the
        /// block's service instance GUID equals the DefaultServiceInstanceGuid app setting and its
        /// first service object has the same name as soDef.ExtendingObject. Unlike
        /// DeleteParamFromSO, names here are compared without regard to case.
        /// </summary>
        private void DeleteFromSmartBoxMethods(string propertyName, SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef)
        {
            foreach(SmartObjects.Authoring.SmartMethodDefinition method in soDef.Methods)
            {
                foreach(ExecutionBlock execBlock in method.ExecutionBlocks)
                {
                    // The setting is read and parsed again for every block. If the setting is
                    // missing or is not a valid GUID, the Guid constructor throws.
                    Guid defaultServiceInstanceGuid = new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]);
                    if (execBlock.ServiceInstance.Guid == defaultServiceInstanceGuid && soDef.ExtendingObject.Name == execBlock.ServiceInstance.ServiceObjects[0].Name)
                    {
                        for (int index = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; index >= 0; index--)
                        {
                            if (String.Compare(execBlock.ServiceInstance.ServiceObjects[0].Properties[index].Name, propertyName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                execBlock.ServiceInstance.ServiceObjects[0].Properties[index].ClearMapping();
                                // The property's stored name is passed rather than propertyName.
                                // So for a propertyName of "total" and a stored name of "Total",
                                // the block-level record is cleared under "Total".
                                execBlock.ClearPropertyMapping(execBlock.ServiceInstance.ServiceObjects[0].Properties[index].Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each Svcs/Svc node must have SvcInst (a GUID string), SvcObj and SvcMethod children,
        /// because Value is read from each without a check. Mappings/Prop and Mappings/Param
        /// children are optional. Every Svc node produces its own execution block through
        /// method.Map.
        /// </summary>
        private void MapServiceMethod(SmartObjects.Authoring.SmartMethodDefinition method, XPathNavigator soMethod)
        {
            foreach(XPathNavigator svc in soMethod.Select("Svcs/Svc"))
            {
                string svcInst = svc.SelectSingleNode("SvcInst").Value;
                string svcObj = svc.SelectSingleNode("SvcObj").Value;
                string svcMethod = svc.SelectSingleNode("SvcMethod").Value;

                // An SvcObj of "defaultSbObject" marks the default SmartBox case. There the real
                // service object name comes from the SvcObjName child instead; the rest matches
                // this branch step for step.
                if (svcObj != "defaultSbObject")
                {
                    // The service instance for extension is fetched by GUID and object name and
                    // parsed with ServiceInstance.Create. The object and its method are then
                    // looked up by name.
                    ServiceObject so = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(svcInst), svcObj)).ServiceObjects[svcObj];
                    ServiceObjectMethod svcMeth = so.Methods[svcMethod];
                    // The identifier returned by Map is passed to every mapping call below, so
                    // each mapping lands in this service's execution block.
                    string execBlock = method.Map(svcMeth);

                    XPathNodeIterator propMappings = svc.Select("Mappings/Prop");
                    XPathNodeIterator paramMappings = svc.Select("Mappings/Param");

                    foreach (XPathNavigator propMapping in propMappings)
                        MapProperty(propMapping, so, method, execBlock);

                    foreach (XPathNavigator paramMapping in paramMappings)
                        MapParameter(paramMapping, svcMeth, method, execBlock);

                    // Recording execBlock on the Svc node lets later readers of the XML find the
                    // block this service was mapped to. The navigator must be editable for
                    // CreateAttribute to work.
                    svc.CreateAttribute("", "execBlock", "", execBlock);
                }
                else //default SmartBox SOserver
                {
                    // SvcObjName is read twice: once to fetch the service instance and once to
                    // index its service objects.
                    ServiceObject so = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(svcInst), svc.SelectSingleNode("SvcObjName").Value)).ServiceObjects[svc.SelectSingleNode("SvcObjName").Value];
                    ServiceObjectMethod svcMeth = so.Methods[svcMethod];
                    string execBlock = method.Map(svcMeth);

                    XPathNodeIterator propMappings = svc.Select("Mappings/Prop");
                    XPathNodeIterator paramMappings = svc.Select("Mappings/Param");

                    foreach (XPathNavigator propMapping in propMappings)
                        MapProperty(propMapping, so, method, execBlock);

                    foreach (XPathNavigator paramMapping in paramMappings)
                        MapParameter(paramMapping, svcMeth, method, execBlock);

                    svc.CreateAttribute("", "execBlock", "", execBlock);
                }
            }
        }

        /// <summary>
        /// Each Prop node supplies MapType and MapName children and a name attribute naming the
        /// service object property. Four map types are handled: "property", "parameter", "system"
        /// and "value". Any other type does nothing. The property and parameter cases also do
        /// nothing if the service property is absent. The system and value cases index it directly
        /// without that check.
        /// </summary>
        private void MapProperty(XPathNavigator propMapping, ServiceObject svcObj, SmartObjects.Authoring.SmartMethodDefinition method, string execBlock)
        {
            string mapType = propMapping.SelectSingleNode("MapType").Value;
            string mapName = propMapping.SelectSingleNode("MapName").Value;
            string propName = propMapping.GetAttribute("name", "");

            if (mapType == "property" && svcObj.Properties.Contains(propName))
            {
                // Here MapName names a property of the SmartObject. That property is mapped onto
                // the service property, inside this execution block, for this method only.
                SmartPropertyDefinition spd = method.SmartObjectDefinition.Properties[mapName];
                ServiceObjectProperty sop = svcObj.Properties[propName];

                method.SmartObjectDefinition.MapProperty(spd, sop, execBlock, method.Name);
            }
            else if (mapType == "parameter" && svcObj.Properties.Contains(propName))
            {
                ServiceObjectProperty sop = svcObj.Properties[propName];
                // Here MapName names one of the SmartObject method's own parameters.
                SmartMethodParameterDefinition spampd = method.Parameters[mapName];

                method.MapParameter(sop, spampd, execBlock);
            }
            else if (mapType == "system")
            {
                ServiceObjectProperty sop = svcObj.Properties[propName];
                SystemType systemType;

                // MapName is upper-cased first, so case does not matter. For example,
                // "SoServerDate" becomes "SOSERVERDATE" and maps to SystemType.SoServerDate. An
                // unrecognised name such as "Foo" falls through to SoDispName.
                switch (mapName.ToUpperInvariant())
                {
                    case "SODISPNAME":
                        systemType = SystemType.SoDispName;
                        break;
                    case "SONAME":
                        systemType = SystemType.SoName;
                        break;
                    case "SOGUID":
                        systemType = SystemType.SoGUID;
                        break;
                    case "SOCONNECTEDFQN":
                        systemType = SystemType.SoConnectedFQN;
                        break;
                    case "SOCONNECTEDEMAIL":
                        systemType = SystemType.SoConnectedEmail;
                        break;
                    case "SOCONNECTEDNAME":
                        systemType = SystemType.SoConnectedName;
                        break;
                    case "SOCONNECTEDDISPLAYNAME":
                        systemType = SystemType.SoConnectedDisplayName;
                        break;
                    case "SOCONNECTEDMANAGER":
                        systemType = SystemType.SoConnectedManager;
                        break;
                    case "SOSERVERDATE":
                        systemType = SystemType.SoServerDate;
                        break;
                    case "SOSERVERTIME":
                        systemType = SystemType.SoServerTime;
                        break;
                    case "SOSERVERDATETIME":
                        systemType = SystemType.SoServerDateTime;
                        break;
                    default:
                        systemType = SystemType.SoDispName;
                        break;
                }

                method.SmartObjectDefinition.MapProperty(systemType, sop, execBlock, method.Name);
            }
            else if (mapType == "value")
            {
                // For the value type, MapName holds the literal value itself, not the name of
                // anything.
                var sop = svcObj.Properties[propName];
                method.SmartObjectDefinition.MapProperty(mapName, sop, execBlock, method.Name);
            }

        }

        /// <summary>
        /// Mirrors MapProperty but targets the service method's parameters. The parameter name is
        /// checked against svcMethod.Parameters in the property and parameter cases only. Unknown
        /// map types are ignored.
        /// </summary>
        private void MapParameter(XPathNavigator paramMapping, ServiceObjectMethod svcMethod, SmartObjects.Authoring.SmartMethodDefinition method, string execBlock)
        {
            string mapType = paramMapping.SelectSingleNode("MapType").Value;
            string mapName = paramMapping.SelectSingleNode("MapName").Value;
            string paramName = paramMapping.GetAttribute("name", "");

            if (mapType == "property" && svcMethod.Parameters.Contains(paramName))
            {
                SmartPropertyDefinition spd = method.SmartObjectDefinition.Properties[mapName];
                ServiceObjectMethodParameter soparam = svcMethod.Parameters[paramName];

                // Maps the SmartObject property named by MapName onto the service method
                // parameter, inside this execution block.
                method.SmartObjectDefinition.MapParameter(spd, soparam, execBlock, method.Name);
            }
            else if (mapType == "parameter" && svcMethod.Parameters.Contains(paramName))
            {
                ServiceObjectMethodParameter soparam = svcMethod.Parameters[paramName];
                SmartMethodParameterDefinition spampd = method.Parameters[mapName];

                // Links the SmartObject method parameter to the service method parameter within
                // this execution block.
                method.MapParameter(soparam, spampd, execBlock);
            }
            else if (mapType == "system")
            {
                ServiceObjectMethodParameter soparam = svcMethod.Parameters[paramName];
                SystemType systemType;

                // Same name table and SoDispName fallback as in MapProperty.
                switch (mapName.ToUpperInvariant())
                {
                    case "SODISPNAME":
                        systemType = SystemType.SoDispName;
                        break;
                    case "SONAME":
                        systemType = SystemType.SoName;
                        break;
                    case "SOGUID":
                        systemType = SystemType.SoGUID;
                        break;
                    case "SOCONNECTEDFQN":
                        systemType = SystemType.SoConnectedFQN;
                        break;
                    case "SOCONNECTEDEMAIL":
                        systemType = SystemType.SoConnectedEmail;
                        break;
                    case "SOCONNECTEDNAME":
                        systemType = SystemType.SoConnectedName;
                        break;
                    case "SOCONNECTEDDISPLAYNAME":
                        systemType = SystemType.SoConnectedDisplayName;
                        break;
                    case "SOCONNECTEDMANAGER":
                        systemType = SystemType.SoConnectedManager;
                        break;
                    case "SOSERVERDATE":
                        systemType = SystemType.SoServerDate;
                        break;
                    case "SOSERVERTIME":
                        systemType = SystemType.SoServerTime;
                        break;
                    case "SOSERVERDATETIME":
                        systemType = SystemType.SoServerDateTime;
                        break;
                    default:
                        systemType = SystemType.SoDispName;
                        break;
                }

                method.SmartObjectDefinition.MapParameter(systemType, soparam, execBlock, method.Name);
            }
            else if (mapType == "value")
            {
                ServiceObjectMethodParameter soparam = svcMethod.Parameters[paramName];
                // Literal values for parameters go through MapParameterValue, whereas MapProperty
                // passes its literal to MapProperty.
                method.SmartObjectDefinition.MapParameterValue(mapName, soparam, execBlock, method.Name);
            }
        }
    }
}
