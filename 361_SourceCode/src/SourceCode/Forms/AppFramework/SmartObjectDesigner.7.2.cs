/*
 * Builds XML fragments for a designer's tree view and its method-detail panes from service
 * instances, service objects and methods read through _managementServer. GetDefaultObjects and
 * GetServiceObjectMethods write "nodes"/"node" tree markup whose ids join the instance guid,
 * object name and method name with "@". The private GetServiceMethodDetails(ServiceObjectMethod)
 * writes one "Method" element, and the other detail methods reuse it. The public
 * GetServiceMethodDetails adds instance data to that element, and GetServiceMethodsDetails wraps
 * several of them in a list. GetSmartBoxMappings and GetDefaultObjects both read the
 * "DefaultServiceInstanceGuid" app setting to find their service instance.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using SourceCode.Forms.DataSources;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using Utils = SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Writes a root "nodes" element with two levels. First comes a "defaultSbObject" node
        /// whose child nodes are the methods of the instance's first extend object. After it come
        /// sibling nodes for every other service object of the default instance. An object whose
        /// name equals soName is skipped, with case ignored, so for soName "customer" an object
        /// named "Customer" is left out.
        /// </summary>
        internal string GetDefaultObjects(string soName)
        {
            ServiceExplorer servExplorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.Magnify));
            // The Guid constructor throws if the app setting is absent or not a valid guid, so the
            // setting must hold a guid string.
            ServiceInstance servInst = GetServiceInstance(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), servExplorer);
            // Loads the instance's service object collection before the loop below reads
            // servInst.ServiceObjects.
            servInst.UpdateServiceObjects(_managementServer.GetServiceObjectCollection(servInst.Guid));

            StringBuilder methodOutput = new StringBuilder();
            using (System.Xml.XmlWriter writer = Utils.XmlHelper.CreateXmlWriter(methodOutput))
            {
                writer.WriteStartElement("nodes");
                writer.WriteStartElement("node");
                writer.WriteAttributeString("id", "defaultSbObject");
                writer.WriteAttributeString("text", "(Current SmartObject)");
                writer.WriteAttributeString("haschildren", "true");
                writer.WriteAttributeString("icon", "svcObj");

                // Method nodes have no "haschildren" attribute, so they are leaves under the
                // default node.
                for (int i = 0; i < servInst.Extender.ExtendObjects[0].Methods.Count; i++)
                {
                    writer.WriteStartElement("node");
                    writer.WriteAttributeString("id", servInst.Extender.ExtendObjects[0].Methods[i].Name);
                    writer.WriteAttributeString("text", servInst.Extender.ExtendObjects[0].Methods[i].Metadata.DisplayName);
                    writer.WriteAttributeString("icon", "svcMethod");
                    writer.WriteEndElement();
                }
                // Closes the defaultSbObject node, so the service object nodes below become its
                // siblings rather than its children.
                writer.WriteEndElement();
                for (int i = 0; i < servInst.ServiceObjects.Count; i++)
                {
                    // Both names are upper-cased with the invariant culture, which makes the match
                    // case-insensitive. The matching object is already shown by the default node
                    // above.
                    if (servInst.ServiceObjects[i].Name.ToUpperInvariant() != soName.ToUpperInvariant())
                    {
                        writer.WriteStartElement("node");
                        // The id has the form "svcObj_<instance guid>@<object name>", which
                        // carries the instance guid and object name that GetServiceObjectMethods
                        // takes as arguments.
                        writer.WriteAttributeString("id", "svcObj_" + servInst.Guid.ToString() + "@" + servInst.ServiceObjects[i].Name);
                        writer.WriteAttributeString("text", servInst.ServiceObjects[i].Metadata.DisplayName);
                        writer.WriteAttributeString("haschildren", "true");
                        writer.WriteAttributeString("icon", "svcObj");
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            return methodOutput.ToString();
        }
        /// <summary>
        /// Reads props as XML whose root holds "Prop" children. Each Prop needs a name attribute
        /// and Dispname, Desc, Type and Key children. Each Prop is added as a property of the
        /// "Default" extender. A complete SmartObjectDefinition is then generated, and the method
        /// returns detail XML for the first service method behind the generated method named
        /// svcMethod.
        /// </summary>
        internal string GetSmartBoxMappings(string svcMethod, string props)
        {
            // Set the Service Instance            
            ServiceInstance svcInst = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), String.Empty));
            ExtendObject extObj = svcInst.GetCreateExtender("Default");
            foreach (System.Xml.XPath.XPathNavigator node in Utils.XmlHelper.CreateXmlDocument(props).DocumentElement.CreateNavigator().Select("Prop"))
            {
                ExtendObjectProperty prop = new ExtendObjectProperty();
                prop.Name = node.GetAttribute("name", String.Empty);
                prop.Metadata.DisplayName = node.SelectSingleNode("Dispname").Value;
                prop.Metadata.Description = node.SelectSingleNode("Desc").Value;
                // The zero value is used only so that GetType supplies the enum type to
                // Enum.Parse.
                PropertyDefinitionType propType = 0;
                // The type text is trimmed, lowercased and stripped of "/" before a
                // case-insensitive parse. For example, " Date/Time " becomes "datetime". Text that
                // matches no enum member makes Enum.Parse throw.
                propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), node.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                prop.Type = propType;
                // Key is compared to "true" ignoring case with the invariant culture, so "TRUE"
                // counts as a key. Any other value, including an empty one, gives an InputMapping.
                // A key of Binary type becomes an OutputMapping instead of a KeyInputMapping.
                if (string.Compare(node.SelectSingleNode("Key").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    if (prop.Type.Equals(PropertyDefinitionType.Binary))
                    {
                        prop.ExtendType = ExtendPropertyType.OutputMapping;
                    }
                    else
                    {
                        prop.ExtendType = ExtendPropertyType.KeyInputMapping;
                    }
                }
                else { prop.ExtendType = ExtendPropertyType.InputMapping; }
                extObj.Properties.Add(prop);
            }
            SmartObjectDefinition sobDef = new SourceCode.SmartObjects.Authoring.SmartObjectDefinition();
            // Generates the definition, including its methods, from the properties added to extObj
            // above.
            sobDef.Create(extObj, SmartObjectDefinitionType.Complete);

            // Follows the named method to its first execution block, then to that block's
            // instance, its first service object and that object's first method, and renders the
            // result with the shared Method writer.
            return GetServiceMethodDetails(sobDef.Methods[svcMethod].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0]).ToString();
        }
        /// <summary>
        /// Passes updateParent as false, so the result holds only method nodes with no parent
        /// object entry.
        /// </summary>
        internal string GetServiceObjectMethod(Guid svcInstance, string objectName)
        {
            return GetServiceObjectMethods(svcInstance, objectName, false);
        }
        /// <summary>
        /// Each method of the object becomes a leaf node with the id "svcMethod_&lt;instance
        /// guid&gt;@&lt;object name&gt;@&lt;method name&gt;" and a lowercase "svcobjguid"
        /// attribute. When updateParent is true, the object entry from WriteServiceInstanceObject
        /// is written inside "nodes" before the method nodes.
        /// </summary>
        internal string GetServiceObjectMethods(Guid svcInstance, string objectName, bool updateParent)
        {
            ServiceObject serviceInstanceObject = ServiceObject.Create(_managementServer.GetServiceInstanceServiceObject(svcInstance, objectName));

            StringBuilder methodOutput = new StringBuilder();
            using (System.Xml.XmlWriter writer = Utils.XmlHelper.CreateXmlWriter(methodOutput))
            {
                writer.WriteStartElement("nodes");
                if (updateParent)
                {
                    WriteServiceInstanceObject(writer, svcInstance.ToString(), serviceInstanceObject, true);
                }
                for (int i = 0; i < serviceInstanceObject.Methods.Count; i++)
                {
                    writer.WriteStartElement("node");
                    // String concatenation formats the guid in its default hyphenated lowercase
                    // form, which matches the format of the svcObj_ ids.
                    writer.WriteAttributeString("id", "svcMethod_" + svcInstance + "@" + serviceInstanceObject.Name + "@" + serviceInstanceObject.Methods[i].Name);
                    writer.WriteAttributeString("text", serviceInstanceObject.Methods[i].Metadata.DisplayName);
                    writer.WriteAttributeString("icon", "svcMethod");
                    writer.WriteAttributeString("svcobjguid", serviceInstanceObject.Guid.ToString().ToLower());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return methodOutput.ToString();
        }

        /// <summary>
        /// Parses a JSON list of requests. Each entry's svcguid, svcobj and svcmethod is rendered
        /// by GetServiceMethodDetails, and the results are joined in input order inside a "Methods"
        /// element. An empty list yields "&lt;Methods&gt;&lt;/Methods&gt;".
        /// </summary>
        internal string GetServiceMethodsDetails(string svcMethodsObj)
        {
            SourceCode.Json.JsonReader reader = new SourceCode.Json.JsonReader(svcMethodsObj);
            reader.Read();
            SmartObjects.ObjectModel.ServiceObjectRequestInfoCollection methods = new SmartObjects.ObjectModel.ServiceObjectRequestInfoCollection(reader);

            StringBuilder output = new StringBuilder();
            output.Append("<Methods>");
            for (int i = 0; i < methods.Count; i++)
            {
                output.Append(GetServiceMethodDetails(methods[i].svcguid.ToString(), methods[i].svcobj, methods[i].svcmethod));
            }
            output.Append("</Methods>");
            return output.ToString();
        }
        /// <summary>
        /// Renders the named method, then adds a "ServiceInstance" element to it. That element
        /// holds the instance display name as CDATA and the instance name and guid as attributes,
        /// all taken from the instance XML on the server.
        /// </summary>
        internal string GetServiceMethodDetails(string svcGuid, string svcObjName, string svcMethodName)
        {
            ServiceObjectMethod method = ServiceObject.Create(_managementServer.GetServiceInstanceServiceObject(new Guid(svcGuid), svcObjName)).Methods[svcMethodName];
            System.Xml.XmlDocument mainDoc = Utils.XmlHelper.CreateXmlDocument(GetServiceMethodDetails(method).ToString());
            System.Xml.XmlDocument svcInst = Utils.XmlHelper.CreateXmlDocument(_managementServer.GetServiceInstance(new Guid(svcGuid)));

            System.Xml.XmlNode svInstNode = svcInst.SelectSingleNode("serviceinstance");
            System.Xml.XmlElement svcInstEl = mainDoc.CreateElement("ServiceInstance");
            // Inserting before Params places the new element right after ServiceObject. Child
            // order then becomes Dispname, Desc, Type, ServiceObject, ServiceInstance, Params,
            // InputProps, ReturnProps.
            mainDoc.DocumentElement.InsertBefore(svcInstEl, mainDoc.SelectSingleNode("Method/Params"));
            System.Xml.XmlCDataSection svcInstDispName = mainDoc.CreateCDataSection(svInstNode.SelectSingleNode("metadata/display/displayname").InnerText);
            svcInstEl.AppendChild(svcInstDispName);
            System.Xml.XmlAttribute svcInstName = mainDoc.CreateAttribute("name");
            svcInstName.Value = svInstNode.Attributes["name"].Value;
            svcInstEl.Attributes.Append(svcInstName);
            System.Xml.XmlAttribute svcInstFolName = mainDoc.CreateAttribute("guid");
            svcInstFolName.Value = svInstNode.Attributes["guid"].Value;
            svcInstEl.Attributes.Append(svcInstFolName);
            // Returns the root element's OuterXml, so the string has no XML declaration and can be
            // concatenated inside the Methods wrapper.
            return mainDoc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Writes one "Method" element holding the method's name, metadata, type and owning service
        /// object, then its Params, InputProps and ReturnProps lists. Each entry carries a display
        /// name, a description, a lowercased type and a friendly type name. A "Map" child is added
        /// only when the mapping type is not None.
        /// </summary>
        private StringBuilder GetServiceMethodDetails(ServiceObjectMethod svcMethod)
        {
            StringBuilder output = new StringBuilder();
            SmartObjectFriendlyTypeResolver friendlyTypeResolver = new SmartObjectFriendlyTypeResolver();
            using (System.Xml.XmlWriter writer = Utils.XmlHelper.CreateXmlWriter(output))
            {
                writer.WriteStartElement("Method");
                writer.WriteAttributeString("name", svcMethod.Name);

                writer.WriteElementString("Dispname", svcMethod.Metadata.DisplayName);
                writer.WriteElementString("Desc", svcMethod.Metadata.Description);
                // The method type keeps the casing of its enum name, unlike the parameter and
                // property types below, which are lowercased.
                writer.WriteElementString("Type", svcMethod.Type.ToString());

                writer.WriteStartElement("ServiceObject");
                writer.WriteAttributeString("guid", svcMethod.ServiceObject.Guid.ToString().ToLower());
                writer.WriteAttributeString("name", svcMethod.ServiceObject.Name);
                writer.WriteCData(svcMethod.ServiceObject.DisplayName);
                writer.WriteEndElement();

                writer.WriteStartElement("Params");
                for (int j = 0; j < svcMethod.Parameters.Count; j++)
                {
                    writer.WriteStartElement("Param");
                    writer.WriteAttributeString("name", svcMethod.Parameters[j].Name);
                    // Parameters report whether they are required as lowercase "true" or "false".
                    writer.WriteAttributeString("required", svcMethod.Parameters[j].IsRequired.ToString().ToLowerInvariant());
                    writer.WriteElementString("Dispname", svcMethod.Parameters[j].Metadata.DisplayName);
                    writer.WriteElementString("Desc", svcMethod.Parameters[j].Metadata.Description);
                    writer.WriteElementString("Type", svcMethod.Parameters[j].Type.ToString().ToLowerInvariant());
                    // The friendly type is looked up from the same lowercased type name that is
                    // written in Type.
                    writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.Parameters[j].Type.ToString().ToLowerInvariant()));
                    if (svcMethod.Parameters[j].Map.MappingType != PropertyMappingType.None)
                    {
                        writer.WriteStartElement("Map");
                        writer.WriteAttributeString("name", svcMethod.Parameters[j].Name);
                        writer.WriteElementString("MapType", svcMethod.Parameters[j].Map.MappingType.ToString().ToLowerInvariant());
                        writer.WriteElementString("MapName", svcMethod.Parameters[j].Map.Name);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("InputProps");
                for (int j = 0; j < svcMethod.InputProperties.Count; j++)
                {
                    writer.WriteStartElement("Prop");
                    writer.WriteAttributeString("name", svcMethod.InputProperties[j].Name);
                    // Whether an input property is required comes from the method's validation
                    // list, not from the property itself. This value is not lowercased, so it
                    // reads "True" or "False".
                    writer.WriteAttributeString("required", svcMethod.Validation.RequiredProperties.Contains(svcMethod.InputProperties[j].Name).ToString());
                    writer.WriteElementString("Dispname", svcMethod.InputProperties[j].Metadata.DisplayName);
                    writer.WriteElementString("Desc", svcMethod.InputProperties[j].Metadata.Description);
                    writer.WriteElementString("Type", svcMethod.InputProperties[j].Type.ToString().ToLowerInvariant());
                    writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.InputProperties[j].Type.ToString().ToLowerInvariant()));
                    if (svcMethod.InputProperties[j].Map.MappingType != PropertyMappingType.None)
                    {
                        writer.WriteStartElement("Map");
                        writer.WriteAttributeString("name", svcMethod.InputProperties[j].Name);
                        writer.WriteElementString("MapType", svcMethod.InputProperties[j].Map.MappingType.ToString().ToLowerInvariant());
                        writer.WriteElementString("MapName", svcMethod.InputProperties[j].Map.Name);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Return properties carry no required attribute.
                writer.WriteStartElement("ReturnProps");
                for (int j = 0; j < svcMethod.ReturnProperties.Count; j++)
                {
                    writer.WriteStartElement("Prop");
                    writer.WriteAttributeString("name", svcMethod.ReturnProperties[j].Name);
                    writer.WriteElementString("Dispname", svcMethod.ReturnProperties[j].Metadata.DisplayName);
                    writer.WriteElementString("Desc", svcMethod.ReturnProperties[j].Metadata.Description);
                    writer.WriteElementString("Type", svcMethod.ReturnProperties[j].Type.ToString().ToLowerInvariant());
                    writer.WriteElementString("TypeDispname", friendlyTypeResolver.GetFriendlyType(svcMethod.ReturnProperties[j].Type.ToString().ToLowerInvariant()));
                    if (svcMethod.ReturnProperties[j].Map.MappingType != PropertyMappingType.None)
                    {
                        writer.WriteStartElement("Map");
                        writer.WriteAttributeString("name", svcMethod.ReturnProperties[j].Name);
                        writer.WriteElementString("MapType", svcMethod.ReturnProperties[j].Map.MappingType.ToString().ToLowerInvariant());
                        writer.WriteElementString("MapName", svcMethod.ReturnProperties[j].Map.Name);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // The builder is returned only after the using block has disposed the writer, which
            // flushes any buffered output into it.
            return output;
        }
    }
}
