/*
 * Builds XML that describes service instances, their service objects and their methods, for a
 * designer tree and for method detail views, using the management server held in
 * _managementServer. GetDefaultObjects and GetServiceObjectMethods write "nodes" lists of "node"
 * elements whose ids join the instance guid, object name and method name with "@".
 * GetSmartBoxMappings turns an XML property list into an extend object, generates a SmartObject
 * definition from it and returns the detail XML of one of its methods. Each detail path ends in
 * the private GetServiceMethodDetails writer. The string overload then inserts a ServiceInstance
 * element, and GetServiceMethodsDetails wraps several such results in a Methods root.
 */
using SourceCode.Forms.SmartObjects.ObjectModel;
using SourceCode.Forms.Utilities;
using SourceCode.Json;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.Forms.AppFramework
{
  public partial class SmartObjectDesigner : IDisposable
  {
    /// <summary>
    /// Returns the top tree level for the default service instance named by the
    /// DefaultServiceInstanceGuid app setting. It writes a fixed "defaultSbObject" node holding the
    /// methods of the first extend object, then one node per service object, leaving out the object
    /// named soName.
    /// </summary>
    internal string GetDefaultObjects(string soName)
    {
      ServiceExplorer serviceExplorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.ObjectMethodParameter));
      ServiceInstance serviceInstance = GetServiceInstance(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), serviceExplorer);
      serviceInstance.UpdateServiceObjects(_managementServer.GetServiceObjectCollection(serviceInstance.Guid));//update SOs reference,since they were intitialized
      StringBuilder builder = new StringBuilder();
      using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
      {
        // write the outer node
        writer.WriteStartElement("nodes");

        // write the predefined defaultSbObject root node
        writer.WriteStartElement("node");
        writer.WriteAttributeString("id", "defaultSbObject");
        writer.WriteAttributeString("text", "(Current SmartObject)");
        writer.WriteAttributeString("haschildren", "true");
        writer.WriteAttributeString("icon", "svcObj");

        // These method nodes are children of defaultSbObject, which stays open until the
        // WriteEndElement after this loop. Their id is the bare method name, unlike the prefixed
        // ids used for service objects below.
        for (int i = 0; i < serviceInstance.Extender.ExtendObjects[0].Methods.Count; i++)
        {
          writer.WriteStartElement("node");
          writer.WriteAttributeString("id", serviceInstance.Extender.ExtendObjects[0].Methods[i].Name);
          writer.WriteAttributeString("text", serviceInstance.Extender.ExtendObjects[0].Methods[i].Metadata.DisplayName);
          writer.WriteAttributeString("icon", "svcMethod");
          writer.WriteEndElement();
        }
        writer.WriteEndElement();


        //Create the service object node
        for (Int32 i = 0; i < serviceInstance.ServiceObjects.Count; i++)
        {
          // Both sides are upper-cased with the invariant culture, so the match ignores case: with
          // soName "customer", an object named "Customer" is skipped. A null soName throws here.
          if (serviceInstance.ServiceObjects[i].Name.ToUpperInvariant() != soName.ToUpperInvariant())
          {
            writer.WriteStartElement("node");
            // For example, an object named Customer gets the id "svcObj_<instance guid>@Customer".
            writer.WriteAttributeString("id", "svcObj_" + serviceInstance.Guid + "@" + serviceInstance.ServiceObjects[i].Name);
            writer.WriteAttributeString("text", serviceInstance.ServiceObjects[i].Metadata.DisplayName);
            // This marks the node as expandable, but no child nodes are written for it here.
            writer.WriteAttributeString("haschildren", "true");
            writer.WriteAttributeString("icon", "svcObj");
            writer.WriteEndElement();
          }
        }
        // end the nodes element and XML doc
        writer.WriteEndElement();// end nodes element
      }
      return builder.ToString();
    }

    /// <summary>
    /// props is an XML document whose root holds Prop elements. Each has a name attribute and
    /// Dispname, Desc, Type and Key children. They become properties of the "Default" extend object
    /// on the default service instance, and a SmartObject definition is generated from it.
    /// </summary>
    internal string GetSmartBoxMappings(string svcMethod, string props)
    {
      ServiceInstance svcInst = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), ""));
      ExtendObject ext = svcInst.GetCreateExtender("Default");

      // Select("Prop") matches only direct Prop children of the root. If a Prop lacks Dispname,
      // Desc, Type or Key, SelectSingleNode returns null and the following member access throws.
      foreach (XPathNavigator navi in XmlHelper.CreateXmlDocument(props).DocumentElement.CreateNavigator().Select("Prop"))
      {
        ExtendObjectProperty extProp = new ExtendObjectProperty();
        extProp.Name = navi.GetAttribute("name", "");
        extProp.Metadata.DisplayName = navi.SelectSingleNode("Dispname").Value;
        extProp.Metadata.Description = navi.SelectSingleNode("Desc").Value;

        PropertyDefinitionType propType = new PropertyDefinitionType();
        // The Type text is trimmed, lower-cased and stripped of "/" before a case-insensitive
        // parse, so " Date/Time " becomes "datetime". Text that matches no enum member throws
        // ArgumentException. The value assigned on the line above serves only to supply GetType.
        propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), navi.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
        extProp.Type = propType;

        // Key is compared to "true" ignoring case, so "True" or "TRUE" marks a key. Any other
        // text, including empty, gives a plain property, and Decimal keys get their own key type.
        if (string.Compare(navi.SelectSingleNode("Key").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
        {
          if (extProp.Type.Equals(PropertyDefinitionType.Decimal))
            extProp.ExtendType = ExtendPropertyType.DecimalPrimaryKey;
          else
            extProp.ExtendType = ExtendPropertyType.PrimaryKey;
        }
        else
          extProp.ExtendType = ExtendPropertyType.Property;


        ext.Properties.Add(extProp);
      }

      SmartObjectDefinition smartboxDef = new SmartObjectDefinition();
      smartboxDef.Create(ext, SmartObjectDefinitionType.BasedOnDefaultService);
      // The method is looked up by svcMethod in the generated definition. Only the first execution
      // block, its instance's first service object and that object's first method are described.
      return GetServiceMethodDetails(smartboxDef.Methods[svcMethod].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0]).ToString();
    }

    /// <summary>
    /// Same as GetServiceObjectMethods without the parent node.
    /// </summary>
    internal string GetServiceObjectMethod(Guid svcInstance, string objectName)
    {
      return GetServiceObjectMethods(svcInstance, objectName, false);
    }

    /// <summary>
    /// Returns a "nodes" list of the object's methods. When updateParent is true, whatever
    /// WriteServiceInstanceObject writes comes before the method nodes inside "nodes".
    /// </summary>
    internal string GetServiceObjectMethods(Guid svcInstance, string objectName, Boolean updateParent)
    {
      ServiceObject serviceObject = ServiceObject.Create(_managementServer.GetServiceInstanceServiceObject(svcInstance, objectName));
      StringBuilder builder = new StringBuilder();
      using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
      {
        writer.WriteStartElement("nodes");
        if (updateParent)
          WriteServiceInstanceObject(writer, svcInstance.ToString(), serviceObject, true);

        for (int i = 0; i < serviceObject.Methods.Count; i++)
        {
          writer.WriteStartElement("node");
          // For example, "svcMethod_<instance guid>@Customer@Load". Its three parts match the
          // three arguments of the string overload of GetServiceMethodDetails.
          writer.WriteAttributeString("id", "svcMethod_" + svcInstance + "@" + serviceObject.Name + "@" + serviceObject.Methods[i].Name);
          writer.WriteAttributeString("text", serviceObject.Methods[i].Metadata.DisplayName);
          writer.WriteAttributeString("icon", "svcMethod");
          writer.WriteAttributeString("svcobjguid", serviceObject.Guid.ToString().ToLower());
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
      }
      return builder.ToString();
    }

    /// <summary>
    /// svcMethodsObj is JSON read into a ServiceObjectRequestInfoCollection. Each entry's detail
    /// XML is appended as text inside &lt;Methods&gt;, so an empty collection yields
    /// "&lt;Methods&gt;&lt;/Methods&gt;".
    /// </summary>
    internal string GetServiceMethodsDetails(String svcMethodsObj)
    {
      JsonReader jsonReader = new JsonReader(svcMethodsObj, null);
      // Read is called first so the reader is positioned on the first token before the collection
      // constructor consumes it.
      jsonReader.Read();
      ServiceObjectRequestInfoCollection svcMethodKeys = new ServiceObjectRequestInfoCollection(jsonReader);
      StringBuilder builder = new StringBuilder();
      builder.Append("<Methods>");
      for (int i = 0; i < svcMethodKeys.Count; i++)
      {
        builder.Append(this.GetServiceMethodDetails(svcMethodKeys[i].svcguid.ToString(), svcMethodKeys[i].svcobj, svcMethodKeys[i].svcmethod));
      }
      builder.Append("</Methods>");
      return builder.ToString();
    }

    /// <summary>
    /// Describes one method by instance guid, object name and method name. It adds a
    /// ServiceInstance element holding the instance display name as CDATA and its name and guid
    /// attributes, copied from the server's serviceinstance XML.
    /// </summary>
    internal string GetServiceMethodDetails(string svcGuid, string svcObjName, string svcMethodName)
    {
      ServiceObject serviceObject = ServiceObject.Create(_managementServer.GetServiceInstanceServiceObject(new Guid(svcGuid), svcObjName));
      ServiceObjectMethod serviceMethod = serviceObject.Methods[svcMethodName];

      XmlDocument methodDoc = XmlHelper.CreateXmlDocument(GetServiceMethodDetails(serviceMethod).ToString());

      XmlDocument svcInstDoc = XmlHelper.CreateXmlDocument(_managementServer.GetServiceInstance(new Guid(svcGuid)));
      XmlNode svcInst = svcInstDoc.SelectSingleNode("serviceinstance");

      XmlElement svcInstEle = methodDoc.CreateElement("ServiceInstance");
      // The private writer always emits Params, so this reference node exists. ServiceInstance
      // therefore lands after the ServiceObject element and before Params.
      methodDoc.DocumentElement.InsertBefore(svcInstEle, methodDoc.SelectSingleNode("Method/Params"));

      XmlCDataSection svcInstDispName = methodDoc.CreateCDataSection(svcInst.SelectSingleNode("metadata/display/displayname").InnerText);
      svcInstEle.AppendChild(svcInstDispName);

      XmlAttribute n = methodDoc.CreateAttribute("name");
      n.Value = svcInst.Attributes["name"].Value;
      svcInstEle.Attributes.Append(n);

      XmlAttribute g = methodDoc.CreateAttribute("guid");
      g.Value = svcInst.Attributes["guid"].Value;
      svcInstEle.Attributes.Append(g);
      // The root's OuterXml is returned rather than the whole document, so the pieces can be
      // concatenated as in GetServiceMethodsDetails.
      return methodDoc.DocumentElement.OuterXml;
    }

    /// <summary>
    /// Writes one Method element with name, Dispname, Desc, Type, ServiceObject, Params, InputProps
    /// and ReturnProps, in that order. The string overload relies on Params following ServiceObject
    /// when it inserts ServiceInstance.
    /// </summary>
    private StringBuilder GetServiceMethodDetails(ServiceObjectMethod svcMethod)
    {
      StringBuilder sb = new StringBuilder();
      SmartObjectFriendlyTypeResolver friendlyTypeResolver = new SmartObjectFriendlyTypeResolver();
      using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
      {
        writer.WriteStartElement("Method");

        writer.WriteAttributeString("name", svcMethod.Name);
        writer.WriteElementString("Dispname", svcMethod.Metadata.DisplayName);
        writer.WriteElementString("Desc", svcMethod.Metadata.Description);
        writer.WriteElementString("Type", svcMethod.Type.ToString());
        writer.WriteStartElement("ServiceObject");
        writer.WriteAttributeString("guid", svcMethod.ServiceObject.Guid.ToString().ToLower());
        writer.WriteAttributeString("name", svcMethod.ServiceObject.Name);
        writer.WriteCData(svcMethod.ServiceObject.DisplayName);
        writer.WriteEndElement();
        writer.WriteStartElement("Params");
        for (int i = 0; i < svcMethod.Parameters.Count; i++)
        {
          writer.WriteStartElement("Param");
          writer.WriteAttributeString("name", svcMethod.Parameters[i].Name);
          // Parameter "required" comes from IsRequired and is lower-cased to "true" or "false".
          writer.WriteAttributeString("required", svcMethod.Parameters[i].IsRequired.ToString().ToLowerInvariant());
          writer.WriteElementString("Dispname", svcMethod.Parameters[i].Metadata.DisplayName);
          writer.WriteElementString("Desc", svcMethod.Parameters[i].Metadata.Description);
          writer.WriteElementString("Type", svcMethod.Parameters[i].Type.ToString().ToLowerInvariant());
          // TypeDispname is the resolver's friendly name for the lower-cased type name that is
          // also written to Type.
          writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.Parameters[i].Type.ToString().ToLowerInvariant()));
          // A Map element is written only for mapped parameters. It repeats the parameter name and
          // gives the lower-cased mapping type and the mapped name.
          if (svcMethod.Parameters[i].Map.MappingType != PropertyMappingType.None)//Map
          {
            writer.WriteStartElement("Map");
            writer.WriteAttributeString("name", svcMethod.Parameters[i].Name);
            writer.WriteElementString("MapType", svcMethod.Parameters[i].Map.MappingType.ToString().ToLowerInvariant());
            writer.WriteElementString("MapName", svcMethod.Parameters[i].Map.Name);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        //Write Input properties
        writer.WriteStartElement("InputProps");
        for (int i = 0; i < svcMethod.InputProperties.Count; i++)
        {
          writer.WriteStartElement("Prop");
          writer.WriteAttributeString("name", svcMethod.InputProperties[i].Name);
          // For input properties, "required" means the method's validation lists the name. It is
          // written as "True" or "False", without the lower-casing used for parameters.
          writer.WriteAttributeString("required", svcMethod.Validation.RequiredProperties.Contains(svcMethod.InputProperties[i].Name).ToString());
          writer.WriteElementString("Dispname", svcMethod.InputProperties[i].Metadata.DisplayName);
          writer.WriteElementString("Desc", svcMethod.InputProperties[i].Metadata.Description);
          writer.WriteElementString("Type", svcMethod.InputProperties[i].Type.ToString().ToLowerInvariant());
          writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.InputProperties[i].Type.ToString().ToLowerInvariant()));
          if (svcMethod.InputProperties[i].Map.MappingType != PropertyMappingType.None)//Map
          {
            writer.WriteStartElement("Map");
            writer.WriteAttributeString("name", svcMethod.InputProperties[i].Name);
            writer.WriteElementString("MapType", svcMethod.InputProperties[i].Map.MappingType.ToString().ToLowerInvariant());
            writer.WriteElementString("MapName", svcMethod.InputProperties[i].Map.Name);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
        }
        writer.WriteEndElement();


        //Write Return properties
        writer.WriteStartElement("ReturnProps");
        // Return properties carry no "required" attribute, but they get the same Type,
        // TypeDispname and optional Map children.
        for (int i = 0; i < svcMethod.ReturnProperties.Count; i++)
        {
          writer.WriteStartElement("Prop");
          writer.WriteAttributeString("name", svcMethod.ReturnProperties[i].Name);
          writer.WriteElementString("Dispname", svcMethod.ReturnProperties[i].Metadata.DisplayName);
          writer.WriteElementString("Desc", svcMethod.ReturnProperties[i].Metadata.Description);
          writer.WriteElementString("Type", svcMethod.ReturnProperties[i].Type.ToString().ToLowerInvariant());
          writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.ReturnProperties[i].Type.ToString().ToLowerInvariant()));
          if (svcMethod.ReturnProperties[i].Map.MappingType != PropertyMappingType.None)//Map
          {
            writer.WriteStartElement("Map");
            writer.WriteAttributeString("name", svcMethod.ReturnProperties[i].Name);
            writer.WriteElementString("MapType", svcMethod.ReturnProperties[i].Map.MappingType.ToString().ToLowerInvariant());
            writer.WriteElementString("MapName", svcMethod.ReturnProperties[i].Map.Name);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
        // This closes Method. Disposing the writer at the end of the using block flushes it into
        // sb before sb is returned.
        writer.WriteEndElement();
      }
      return sb;
    }
  }
}
