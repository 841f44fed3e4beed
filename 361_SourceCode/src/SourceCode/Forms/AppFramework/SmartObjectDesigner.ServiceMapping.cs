/*
 * Binds SmartObject methods to service object methods and undoes those bindings. MapServiceMethod
 * reads a method's Svcs/Svc XML nodes and resolves each service object through the
 * _managementServer field. It creates an execution block with method.Map, then hands every
 * Mappings/Prop and Mappings/Param node to MapProperty or MapParameter, which dispatch on MapType
 * to the matching mapping call. Afterwards it writes the block id back onto the Svc node as an
 * execBlock attribute. DeleteParamFromSO and DeleteFromSmartBoxMethods work in the opposite
 * direction, clearing mappings that refer to a given name.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml.XPath;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.Forms.AppFramework
{
	public partial class SmartObjectDesigner : IDisposable
	{
		#region Private Methods
		/// <summary>
		/// Clears every binding in the method's execution blocks that points at the SmartObject
		/// parameter named propertyName. Only ServiceObjects[0] of each block, and only its
		/// Methods[0] for parameters, is examined.
		/// </summary>
		private void DeleteParamFromSO(string propertyName, SmartMethodDefinition method)
		{
			foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
			{
				for (int i = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
				{
					// A direct parameter mapping needs a non-null Map and name, Parameter type and
					// a case-sensitive name match. The property's own mapping and the block's
					// record are both cleared.
					if ((execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null) &&
						(execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name != null) &&
						(execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.MappingType == PropertyMappingType.Parameter) &&
						(propertyName == execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name))
					{
						execBlock.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
						execBlock.ClearPropertyMapping(propertyName);
					}
					else if ((execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map != null) &&
							(execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty != null))
					{
						// For an XML-typed property the nested mappings are scanned instead. The
						// first parameter mapping with this name is cleared by name and the scan
						// stops.
						for (int map = 0; map < execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings.Count; map++)
						{
							if (execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[map].MappingType == PropertyMappingType.Parameter &&
								((Mapping)execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[map]).Name == propertyName)
							{
								execBlock.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.ClearMapping(propertyName);
								break;
							}
						}
					}
				}

				// Method parameters get the same direct-mapping check as properties above. There
				// is no nested XML case for parameters.
				for (int i = execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count - 1; i >= 0; i--)
				{
					if ((execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map != null) &&
						(execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name != null) &&
						(execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.MappingType == PropertyMappingType.Parameter) &&
						(propertyName == execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name))
					{
						execBlock.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].ClearMapping();
						execBlock.ClearParameterMapping(propertyName);
					}
				}
			}
		}

		/// <summary>
		/// Across all methods of soDef, clears the property named propertyName only in blocks that
		/// target the default service instance and the object soDef extends. Matching here is
		/// case-insensitive, unlike DeleteParamFromSO.
		/// </summary>
		private void DeleteFromSmartBoxMethods(string propertyName, SmartObjectDefinition soDef)
		{

			foreach (SmartMethodDefinition method in soDef.Methods)
			{
				foreach (ExecutionBlock execBlock in method.ExecutionBlocks)
				{
					// The GUID is read from app settings once per block. A missing setting makes
					// new Guid throw ArgumentNullException, and a malformed one throws
					// FormatException.
					Guid defaultInstance = new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]);

					if (execBlock.ServiceInstance.Guid == defaultInstance
						&& soDef.ExtendingObject.Name == execBlock.ServiceInstance.ServiceObjects[0].Name)
					{
						for (int prop = execBlock.ServiceInstance.ServiceObjects[0].Properties.Count - 1; prop >= 0; prop--)
						{
							if (String.Compare(
								execBlock.ServiceInstance.ServiceObjects[0].Properties[prop].Name,
								propertyName,
								true, CultureInfo.InvariantCulture) == 0)
							{
								execBlock.ServiceInstance.ServiceObjects[0].Properties[prop].ClearMapping();
								// The block record is cleared with the property's stored name
								// rather than propertyName, so the casing matches. For example,
								// propertyName "firstname" matches property "FirstName", and
								// "FirstName" is what gets cleared.
								execBlock.ClearPropertyMapping(
									execBlock.ServiceInstance.ServiceObjects[0].Properties[prop].Name);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each Svc node must have SvcInst (a GUID string), SvcObj and SvcMethod children. If a
		/// child is absent, SelectSingleNode returns null and reading .Value throws
		/// NullReferenceException.
		/// </summary>
		private void MapServiceMethod(SmartMethodDefinition method, XPathNavigator soMethod)
		{
			foreach (XPathNavigator svc in soMethod.Select("Svcs/Svc"))
			{
				string serviceInstanceGuid = svc.SelectSingleNode("SvcInst").Value;
				string serviceObjectName = svc.SelectSingleNode("SvcObj").Value;
				string serviceMethodName = svc.SelectSingleNode("SvcMethod").Value;
				// The marker "defaultSbObject" means the real object name is read from SvcObjName
				// instead. Apart from that, both branches run the same steps.
				if (serviceObjectName != "defaultSbObject")
				{
					// The instance is fetched by GUID and object name, then the object is taken by
					// name from the created instance.
					ServiceObject serviceObject = ServiceInstance.Create(
						_managementServer.GetServiceInstanceForExtend(
						new Guid(serviceInstanceGuid), serviceObjectName)).ServiceObjects[serviceObjectName];
					ServiceObjectMethod serviceMethod = serviceObject.Methods[serviceMethodName];

					// map execBlock on method to smartbox
					string execBlock = method.Map(serviceMethod);

					// map properties and params
					XPathNodeIterator propMappings = svc.Select("Mappings/Prop");
					XPathNodeIterator paramMappings = svc.Select("Mappings/Param");
					// Mappings are applied only after method.Map because each one needs the
					// execBlock id. Afterwards CreateAttribute stores that id on the Svc node,
					// which requires an editable navigator; a read-only one throws
					// NotSupportedException.
					foreach (XPathNavigator propMapping in propMappings)
					{
						this.MapProperty(propMapping, serviceObject, method, execBlock);
					}
					foreach (XPathNavigator paramMapping in paramMappings)
					{
						this.MapParameter(paramMapping, serviceMethod, method, execBlock);
					}

					// attach exec block to the service node
					svc.CreateAttribute("", "execBlock", "", execBlock);
				}
				else
				{
					// default object
					ServiceObject serviceObject = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(
						new Guid(serviceInstanceGuid), svc.SelectSingleNode("SvcObjName").Value)).ServiceObjects[svc.SelectSingleNode("SvcObjName").Value];
					// Only the object name comes from SvcObjName; the method name still comes from
					// SvcMethod.
					ServiceObjectMethod serviceMethod = serviceObject.Methods[serviceMethodName];

					// map execBlock on method to smartbox
					string execBlock = method.Map(serviceMethod);

					// map properties and params
					XPathNodeIterator propMappings = svc.Select("Mappings/Prop");
					XPathNodeIterator paramMappings = svc.Select("Mappings/Param");
					foreach (XPathNavigator propMapping in propMappings)
					{
						this.MapProperty(propMapping, serviceObject, method, execBlock);
					}
					foreach (XPathNavigator paramMapping in paramMappings)
					{
						this.MapParameter(paramMapping, serviceMethod, method, execBlock);
					}

					// attach exec block to the service node
					svc.CreateAttribute("", "execBlock", "", execBlock);
				}
			}
		}

		/// <summary>
		/// The name attribute names the service object property. MapName holds a SmartObject
		/// property, a SmartObject parameter, a system code or a literal value, depending on
		/// MapType. An unrecognised MapType is ignored.
		/// </summary>
		private void MapProperty(XPathNavigator propMapping, ServiceObject svcObj, SmartMethodDefinition method, string execBlock)
		{
			string mapType = propMapping.SelectSingleNode("MapType").Value;
			string mapName = propMapping.SelectSingleNode("MapName").Value;
			string name = propMapping.GetAttribute("name", "");

			switch (mapType)
			{
				case "property":
					// The property and parameter cases skip silently when the service object lacks
					// the property. The system and value cases index it without that check.
					if (svcObj.Properties.Contains(name))
					{
						// mapName must name an existing SmartObject property, because it is looked
						// up directly by the indexer.
						SmartPropertyDefinition prop = method.SmartObjectDefinition.Properties[mapName];
						ServiceObjectProperty serviceobjectprop = svcObj.Properties[name];
						string methodname = method.Name;
						method.SmartObjectDefinition.MapProperty(prop, serviceobjectprop, execBlock, methodname);
					}
					break;
				case "parameter":
					if (svcObj.Properties.Contains(name))
					{
						ServiceObjectProperty svcObjProp = svcObj.Properties[name];
						SmartMethodParameterDefinition param = method.Parameters[mapName];
						method.MapParameter(svcObjProp, param, execBlock);
					}
					break;
				case "system":
					{
						ServiceObjectProperty svcObjProp = svcObj.Properties[name];
						SystemType type;
						// Codes are compared upper-cased invariantly, so "soGuid" becomes "SOGUID"
						// and maps to ServiceObjectGuid. An unknown code falls back to
						// ServiceObjectDisplayName rather than failing.
						switch (mapName.ToUpperInvariant())
						{
							case "SODISPNAME": type = SystemType.ServiceObjectDisplayName; break;
							case "SONAME": type = SystemType.ServiceObjectInternalName; break;
							case "SOGUID": type = SystemType.ServiceObjectGuid; break;
							case "SOCONNECTEDFQN": type = SystemType.ConnectedFQN; break;
							case "SOCONNECTEDEMAIL": type = SystemType.ConnectedMail; break;
							case "SOCONNECTEDNAME": type = SystemType.ConnectedName; break;
							case "SOCONNECTEDDISPLAYNAME": type = SystemType.ConnectedDisplayName; break;
							case "SOCONNECTEDMANAGER": type = SystemType.ConnectedManager; break;
							case "SOSERVERDATE": type = SystemType.ServerDate; break;
							case "SOSERVERTIME": type = SystemType.ServerTime; break;
							case "SOSERVERDATETIME": type = SystemType.ServerDateTime; break;
							default: type = SystemType.ServiceObjectDisplayName; break;
						}
						method.SmartObjectDefinition.MapProperty(type, svcObjProp, execBlock, method.Name);
					}
					break;
				case "value":
					{
						ServiceObjectProperty svcObjProp = svcObj.Properties[name];
						// Here mapName is not a lookup key; the string itself is bound as a fixed
						// value.
						method.SmartObjectDefinition.MapProperty(mapName, svcObjProp, execBlock, method.Name);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Uses the same MapType scheme as MapProperty but for the service method's parameters,
		/// calling the definition's MapParameter overloads and MapParameterValue. There is no
		/// default case, so an unknown MapType does nothing.
		/// </summary>
		private void MapParameter(XPathNavigator paramMapping, ServiceObjectMethod svcMethod, SmartMethodDefinition method, string execBlock)
		{
			string mapType = paramMapping.SelectSingleNode("MapType").Value;
			string mapName = paramMapping.SelectSingleNode("MapName").Value;
			string name = paramMapping.GetAttribute("name", "");

			switch (mapType)
			{
				case "property":
					// The property and parameter cases again require the named parameter to exist
					// on the service method.
					if (svcMethod.Parameters.Contains(name))
					{
						SmartPropertyDefinition prop = method.SmartObjectDefinition.Properties[mapName];
						ServiceObjectMethodParameter param = svcMethod.Parameters[name];
						string methodname = method.Name;
						method.SmartObjectDefinition.MapParameter(prop, param, execBlock, methodname);
					}
					break;

				case "parameter":
					if (svcMethod.Parameters.Contains(name))
					{
						ServiceObjectMethodParameter svcParam = svcMethod.Parameters[name];
						SmartMethodParameterDefinition param = method.Parameters[mapName];
						method.MapParameter(svcParam, param, execBlock);
					}
					break;
				case "system":
					{
						ServiceObjectMethodParameter svcMethodparam = svcMethod.Parameters[name];

						SystemType type;
						// This code table duplicates the one in MapProperty, so a new or changed
						// code must be edited in both to behave the same.
						switch (mapName.ToUpperInvariant())
						{
							case "SODISPNAME": type = SystemType.ServiceObjectDisplayName; break;
							case "SONAME": type = SystemType.ServiceObjectInternalName; break;
							case "SOGUID": type = SystemType.ServiceObjectGuid; break;
							case "SOCONNECTEDFQN": type = SystemType.ConnectedFQN; break;
							case "SOCONNECTEDEMAIL": type = SystemType.ConnectedMail; break;
							case "SOCONNECTEDNAME": type = SystemType.ConnectedName; break;
							case "SOCONNECTEDDISPLAYNAME": type = SystemType.ConnectedDisplayName; break;
							case "SOCONNECTEDMANAGER": type = SystemType.ConnectedManager; break;
							case "SOSERVERDATE": type = SystemType.ServerDate; break;
							case "SOSERVERTIME": type = SystemType.ServerTime; break;
							case "SOSERVERDATETIME": type = SystemType.ServerDateTime; break;
							default: type = SystemType.ServiceObjectDisplayName; break;
						}

						method.SmartObjectDefinition.MapParameter(type, svcMethodparam, execBlock, method.Name);
					}
					break;

				case "value":
					{
						ServiceObjectMethodParameter param = svcMethod.Parameters[name];
						// Literal values go through MapParameterValue, a separate call from the
						// MapParameter overloads used by the other cases.
						method.SmartObjectDefinition.MapParameterValue(mapName, param, execBlock, method.Name);
					}
					break;
			}
		}
		#endregion
	}
}
