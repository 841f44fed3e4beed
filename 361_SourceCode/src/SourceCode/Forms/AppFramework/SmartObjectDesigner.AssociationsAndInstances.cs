/*
 * Turns XML association descriptions into SmartObject association changes that are queued in a
 * publish package. It also renders the management server's service instances, folders and service
 * objects as flat XML node lists for a tree that expands one level at a time. AddAssociation and
 * EditAssociation read an association node's SoGuid, Dispname, AssocType and Props/Prop children,
 * load the related definitions through _managementServer, link them to the given definition and
 * add the definitions they change to the package. Each Get method fetches a fresh service
 * explorer, writes one "nodes" root of self-closing "node" elements through the three Write
 * helpers, and returns the text. Folder ids carry a slash-separated path that
 * GetServiceFolderChildren later splits to find the same folder again.
 */
using System;
using System.Xml;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;
using System.Configuration;
using System.Xml.XPath;
using SourceCode.Forms.Utilities;
using SmartPropertyDefinition = SourceCode.SmartObjects.Authoring.SmartPropertyDefinition;
using System.Text;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Adds a new association to soDef. Non-composite types link soDef to an existing object. A
        /// Composite type builds a new composite object from a service instance and links soDef and
        /// the target through it. serviceInstanceGuid is used only in the Composite branch.
        /// </summary>
        void AddAssociation(SmartObjectDefinitionsPublish publishPackage, 
                                                            SmartObjectDefinition soDef, 
                                                            XPathNavigator association, 
                                                            string serviceInstanceGuid = null)
        {

            string associationName = association.GetAttribute("name", "");
            Guid soGuid = new Guid(association.SelectSingleNode("SoGuid").Value);
            string displayName = association.SelectSingleNode("Dispname").Value;
            // This starting value only supplies the enum type to Enum.Parse. The AssocType text is
            // trimmed and parsed case-insensitively, and any unknown name makes Enum.Parse throw.
            AssociationType type = AssociationType.OneMany;
            type = (AssociationType)Enum.Parse(type.GetType(), association.SelectSingleNode("AssocType").Value.Trim(), true);
            
            if (type != AssociationType.Composite)
            {

                SmartObjectDefinition newProperty = null;
                AssociationSmartObject assocObject;

                // Only a ManyMany association that has a NewProperty child adds a property to the
                // target object. The target definition is then loaded, changed and linked both
                // ways.
                if (type == AssociationType.ManyMany && association.SelectSingleNode("NewProperty") != null)
                {

                    newProperty = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soGuid));

                    XPathNavigator newPropNav = association.SelectSingleNode("NewProperty");
                    SmartPropertyDefinition newPropertyDef = new SmartPropertyDefinition();
                    newPropertyDef.Metadata.DisplayName = newPropNav.SelectSingleNode("Dispname").Value;
                    newPropertyDef.Name = newPropNav.GetAttribute("name", "");

                    PropertyDefinitionType propType = default(PropertyDefinitionType);
                    // The type text is trimmed, lower-cased and stripped of "/" before the
                    // case-insensitive parse, so "Date/Time" is parsed as "datetime".
                    propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), newPropNav.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                    newPropertyDef.Type = propType;

                    //SPECIAL CASE FOR THIS BECAUSE MEMO IS NOT SUPPORTED
                    if (newPropertyDef.Type == PropertyDefinitionType.Memo)
                    {
                        newPropertyDef.Type = PropertyDefinitionType.MemoText;
                    }
                    else if (newPropertyDef.Type == PropertyDefinitionType.List)
                    {
                        // A List type is stored as Char on the target.
                        newPropertyDef.Type = PropertyDefinitionType.Char;
                    }

                    newProperty.AddSmartObjectProperties(newPropertyDef);

                }

                // The association object is loaded in both cases, but only the branch without a
                // new property links to it.
                assocObject = AssociationSmartObject.Create(_managementServer.GetAssociationSmartObject(soGuid));

                // Each Prop pairs Name, a property on the other object, with Map, a property on
                // soDef. Both are looked up by name in the Properties collections.
                foreach (XPathNavigator prop in association.Select("Props/Prop"))
                {

                    string metaName = prop.SelectSingleNode("Name").Value;
                    string map = prop.SelectSingleNode("Map").Value;

                    if (newProperty != null)
                    {
                        // The forward link uses the parsed type. The back-link from the target to
                        // soDef is always OneMany, under the same name and display.
                        soDef.AddAssociation(newProperty, newProperty.Properties[metaName], soDef.Properties[map], type, associationName, new Display(displayName));
                        newProperty.AddAssociation(soDef, soDef.Properties[map], newProperty.Properties[metaName], AssociationType.OneMany, associationName, new Display(displayName));
                        // The changed target is queued so that its new property and back-link are
                        // published along with soDef.
                        publishPackage.SmartObjects.Add(newProperty);
                    }
                    else
                    {
                        soDef.AddAssociation(assocObject, assocObject.Properties[metaName], soDef.Properties[map], type, associationName, new Display(displayName));
                    }

                }

            }
            else
            {

                if (string.IsNullOrEmpty(serviceInstanceGuid))
                {
                    // An empty or missing guid falls back to this application setting. The new
                    // Guid call below throws if neither gives a valid guid.
                    serviceInstanceGuid = ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"];
                }

                //Get shared soInstance to extend
                ExtendObject SharedSo = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(serviceInstanceGuid), "")).GetCreateExtender("Default");
                // The composite takes its display name from CompositeSoName, and its system name
                // is derived from that display name so that it does not clash.
                SharedSo.Metadata.DisplayName = association.SelectSingleNode("CompositeSoName").Value;
                SharedSo.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(SharedSo.Metadata.DisplayName);

                //Create extended object
                SmartObjectDefinition newCompositeDef = new SmartObjectDefinition();
                // The composite definition is built on the extender of the shared service
                // instance.
                newCompositeDef.Create(SharedSo, SmartObjectDefinitionType.Composite);

                            
                //Get the definition of the target smartobject
                SmartObjectDefinition rightDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(new Guid(association.SelectSingleNode("SoGuid").Value)));

                
                XPathNodeIterator assoiciationProperties = association.Select("Props/Prop");

                // Each name stays empty until a Prop on that side is seen. If no Prop maps to a
                // side, the lookups in the final two AddAssociation calls use an empty name.
                string leftSideRelationshipName = "";
                string rightSideRelationshipName = "";
                string relationshipName;
                Display displayMetadata;

                foreach (XPathNavigator prop in assoiciationProperties)
                {
                    //Metadata Information 
                    string objectName = prop.SelectSingleNode("Dispname").Value;
                    string objectDataName = prop.SelectSingleNode("Map").Value;
                    string objectType = prop.SelectSingleNode("Type").Value;

                    //Create new abstract smartobject property for use in the composition
                    SmartPropertyDefinition newAbstractProp = new SmartPropertyDefinition();
                    // Every Prop becomes one abstract property on the composite, so the
                    // composite's properties follow the order of the Props.
                    newAbstractProp.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(objectName);
                    newAbstractProp.Metadata.DisplayName = objectName;

                    PropertyDefinitionType propType = default(PropertyDefinitionType);
                    // The same type normalisation as the ManyMany branch is applied here,
                    // including the Memo and List substitutions below.
                    propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), objectType.Trim().ToLower().Replace("/", ""), true);
                    newAbstractProp.Type = propType;

                    //SPECIAL CASE FOR THIS BECAUSE MEMO IS NOT SUPPORTED
                    if (newAbstractProp.Type == PropertyDefinitionType.Memo)
                    {
                        newAbstractProp.Type = PropertyDefinitionType.MemoText;
                    }
                    else if (newAbstractProp.Type == PropertyDefinitionType.List)
                    {
                        newAbstractProp.Type = PropertyDefinitionType.Char;
                    }

                    // Every abstract property is marked unique.
                    newAbstractProp.IsUnique = true;

                    //add new property to composite
                    newCompositeDef.AddSmartObjectProperties(newAbstractProp);

                    // The side is chosen by an exact string comparison of the Prop's SmartObject
                    // text with soDef's display name. For example, "Customer" selects soDef when
                    // soDef displays as "Customer", and any other text selects the target
                    // definition.
                    SmartObjectDefinition leftDef = (prop.SelectSingleNode("SmartObject").Value == soDef.Metadata.DisplayName) ? soDef : rightDef;

                    if (leftDef == soDef)
                    {
                        // A later Prop on the same side overwrites the earlier Map value, so only
                        // the last mapping for each side is kept.
                        leftSideRelationshipName = objectDataName;
                    }
                    else
                    {
                        rightSideRelationshipName = objectDataName;
                    }

                    // This links the side's mapped property to the new abstract property as
                    // OneMany. For a composite named "CustOrder" and a left side named "Customer",
                    // the association name is "CustOrder_Customer" and the display is "<composite
                    // display> <side display>".
                    newCompositeDef.AddAssociation(leftDef, leftDef.Properties[objectDataName], newAbstractProp, AssociationType.OneMany, newCompositeDef.Name + "_" + leftDef.Name, new Display(newCompositeDef.Metadata.DisplayName + " " + leftDef.Metadata.DisplayName));
                    
                }

                // Both directions share one name and display. A target named "Order" and soDef
                // named "Customer" give "Order_Customer", and the display is built the same way
                // from the two display names.
                relationshipName = rightDef.Name + "_" + soDef.Name;
                displayMetadata = new Display(rightDef.Metadata.DisplayName + " " + soDef.Metadata.DisplayName);
                // Properties[0] and Properties[1] are the abstract properties made from the first
                // and second Prop. The link needs at least two Props, and their order decides
                // which abstract property each direction goes through.
                soDef.AddAssociation(rightDef, newCompositeDef, rightDef.Properties[rightSideRelationshipName], soDef.Properties[leftSideRelationshipName], newCompositeDef.Properties[0], AssociationType.Composite, relationshipName, displayMetadata);
                rightDef.AddAssociation(soDef, newCompositeDef, soDef.Properties[leftSideRelationshipName], rightDef.Properties[rightSideRelationshipName], newCompositeDef.Properties[1], AssociationType.Composite, relationshipName, displayMetadata);


                // The target and the composite are queued here with their new links. soDef is
                // changed but not added to the package in this method.
                publishPackage.SmartObjects.Add(rightDef);
                    
                publishPackage.SmartObjects.Add(newCompositeDef);
            }
            
        }

        /// <summary>
        /// Replaces an existing association of the same name on soDef. For composite associations,
        /// it only renames and requeues the composite object.
        /// </summary>
        void EditAssociation(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XPathNavigator assoc)
        {

            string associationName = assoc.GetAttribute("name", "");
            Guid soGuid = new Guid(assoc.SelectSingleNode("SoGuid").Value);
            string displayName = assoc.SelectSingleNode("Dispname").Value;
            AssociationType type = AssociationType.OneMany;
            // Parsed the same way as in AddAssociation, so an unknown AssocType throws here too.
            type = (AssociationType)Enum.Parse(type.GetType(), assoc.SelectSingleNode("AssocType").Value.Trim(), true);

            if (type != AssociationType.Composite)
            {

                SmartObjectDefinition newPropertyDef = null;
                AssociationSmartObject newProperty = null;

                if (type == AssociationType.ManyMany && assoc.SelectSingleNode("NewProperty") != null)
                {

                    newPropertyDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soGuid));
                    
                    XPathNavigator newPropNav = assoc.SelectSingleNode("NewProperty");
                    SmartPropertyDefinition newPropertyDefinition = new SmartPropertyDefinition();
                    newPropertyDefinition.Metadata.DisplayName = newPropNav.SelectSingleNode("Dispname").Value;
                    newPropertyDefinition.Name = newPropNav.GetAttribute("name", "");

                    PropertyDefinitionType propType = default(PropertyDefinitionType);
                    // Unlike AddAssociation, no Memo or List substitution is made here, and the
                    // property is added through Properties.Add.
                    propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), newPropNav.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                    newPropertyDefinition.Type = propType;

                    newPropertyDef.Properties.Add(newPropertyDefinition);

                }

                // As in AddAssociation, this object is loaded in both cases but only used when no
                // new property is built.
                newProperty = AssociationSmartObject.Create(_managementServer.GetAssociationSmartObject(soGuid));

                // The old association, and the target's old back-link, are removed by name once, so
                // the mapping of every Prop below is added to the new one.
                soDef.RemoveAssociation(soDef.Associations[associationName], false, false);
                // The target's old back-link exists to be removed only in the ManyMany path that
                // rebuilds it below.
                if (newPropertyDef != null)
                    newPropertyDef.RemoveAssociation(newPropertyDef.Associations[associationName], false, false);

                foreach (XPathNavigator prop in assoc.Select("Props/Prop"))
                {

                    string metaName = prop.SelectSingleNode("Name").Value;
                    string map = prop.SelectSingleNode("Map").Value;

                    if (newPropertyDef != null)
                    {
                        // Same two-way linking as AddAssociation: the parsed type goes forward and
                        // OneMany goes back, under the original association name.
                        soDef.AddAssociation(newPropertyDef, newPropertyDef.Properties[metaName], soDef.Properties[map], type, associationName, new Display(displayName));

                        newPropertyDef.AddAssociation(soDef, soDef.Properties[map], newPropertyDef.Properties[metaName], AssociationType.OneMany, associationName, new Display(displayName));

                        publishPackage.SmartObjects.Add(newPropertyDef);
                    }
                    else
                    {
                        soDef.AddAssociation(newProperty, newProperty.Properties[metaName], soDef.Properties[map], type, associationName, new Display(displayName));
                    }

                }

            }
            else
            {
                //Access existing composite
                SmartObjectDefinition compositeDef = SmartObjectDefinition.Create(_managementServer.GetAssociationSmartObject(new Guid(assoc.SelectSingleNode("CompositeSoGuid").Value)));
                // In the composite branch only the display name changes. The Props of the
                // association node are not read.
                compositeDef.Metadata.DisplayName = assoc.SelectSingleNode("CompositeSoName").Value;

                publishPackage.SmartObjects.Add(compositeDef);
            }
        }

        /// <summary>
        /// Writes one empty "node" element for a service instance. haschildren is always "true", so
        /// the tree always offers to expand an instance.
        /// </summary>
        void WriteServiceIntance(XmlWriter writer, ServiceInstance serviceInstance, bool isParent)
        {

            writer.WriteStartElement("node");
            writer.WriteAttributeString("id", "svc_" + serviceInstance.Guid);
            writer.WriteAttributeString("text", serviceInstance.Metadata.DisplayName);
            writer.WriteAttributeString("haschildren", "true");
            writer.WriteAttributeString("icon", "svcInst");
            // The lower-case guid in "instance" lets the client request GetServiceObjects for this
            // instance.
            writer.WriteAttributeString("instance", serviceInstance.Guid.ToString().ToLower());
            // The isParent attribute is written only when true and is otherwise absent.
            if (isParent)
            {
                writer.WriteAttributeString("isParent", "true");
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes a folder node whose id holds the instance guid and the folder's full path from
        /// the instance root.
        /// </summary>
        void WriteServiceInstanceFolder(XmlWriter writer, ServiceInstance instance, Folder folder, bool isParent)
        {

            writer.WriteStartElement("node");

            StringBuilder sb = new StringBuilder();
            sb.Append(folder.Name);

            // Walks up through the parent folders, prepending each name. A folder "C" inside "B"
            // inside "A" gives "A/B/C", and the id becomes "svcFolder_<guid>@A/B/C".
            for (Folder currentFolder = folder.ParentFolder; currentFolder != null; currentFolder = currentFolder.ParentFolder)
            {
                sb.Insert(0, currentFolder.Name + "/");
            }

            writer.WriteAttributeString("id", "svcFolder_" + instance.Guid + "@" + sb.ToString());
            writer.WriteAttributeString("text", folder.Metadata.DisplayName);

            // A folder reports children only if it holds service objects or subfolders, so empty
            // folders show no expander.
            bool hasKids = (folder.ServiceObjects.Count > 0 || folder.Folders.Count > 0) ? true : false;
            writer.WriteAttributeString("haschildren", hasKids.ToString().ToLower());
            writer.WriteAttributeString("icon", "svcFolder");
            if (isParent)
            {
                writer.WriteAttributeString("isParent", "true");
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes a service object node. Its id joins the instance id and the object's system name
        /// with "@", and haschildren is always "true".
        /// </summary>
        void WriteServiceInstanceObject(XmlWriter writer, string instanceId, ServiceObject so, bool isParent)
        {
            writer.WriteStartElement("node");
            writer.WriteAttributeString("id", "svcObj_" + instanceId + "@" + so.Name);
            writer.WriteAttributeString("text", so.Metadata.DisplayName);
            writer.WriteAttributeString("haschildren", "true");
            writer.WriteAttributeString("icon", "svcObj");
            writer.WriteAttributeString("svcobjguid", so.Guid.ToString().ToLower());
            if (isParent)
            {
                writer.WriteAttributeString("isParent", "true");
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Lists every service instance of every service as top-level nodes, without folders or
        /// objects.
        /// </summary>
        internal string GetServiceInstances()
        {

            ServiceExplorer smoExplorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.ServiceInstanceObjects));

            StringBuilder sb = new StringBuilder();

            // The writer is disposed before the builder is read, so all pending output is written
            // to sb first.
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("nodes");

                for (int t = 0; t < smoExplorer.Services.Count; t++)
                {
                    for (int i = 0; i < smoExplorer.Services[t].ServiceInstances.Count; i++)
                    {
                        WriteServiceIntance(writer, smoExplorer.Services[t].ServiceInstances[i], false);
                    }
                }

                writer.WriteEndElement();
            }

            return sb.ToString();

        }

        internal string GetServiceObjects(Guid guid)
        {
            return GetServiceObjects(guid, false);
        }

        /// <summary>
        /// Returns one instance's first level of children. When updateParent is true, the instance
        /// node itself comes first with isParent set.
        /// </summary>
        internal string GetServiceObjects(Guid guid, bool updateParent)
        {

            ServiceExplorer smoExplorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.ServiceInstanceObjects));

            ServiceInstance serviceInstance = GetServiceInstance(guid, smoExplorer);

            // The instance's objects and folders are reloaded from the server before they are
            // written, so the output reflects the server's current state.
            serviceInstance.UpdateServiceObjects(_managementServer.GetServiceObjectCollection(serviceInstance.Guid));
            serviceInstance.UpdateServiceFolders(_managementServer.GetServiceFolders(serviceInstance.Guid));

            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("nodes");

                bool hasFolders = false;

                if (updateParent)
                {
                    WriteServiceIntance(writer, serviceInstance, true);
                }
                // When the instance has any folders, only the folders are written at this level.
                if (serviceInstance.Folders.Count > 0)
                {
                    hasFolders = true;
                    for (int i = 0; i < serviceInstance.Folders.Count; i++)
                    {
                        WriteServiceInstanceFolder(writer, serviceInstance, serviceInstance.Folders[i], false);
                    }
                }
                // Service objects are listed at this level only when the instance has no folders
                // at all.
                if (!hasFolders)
                {
                    for (int i = 0; i < serviceInstance.ServiceObjects.Count; i++)
                    {
                        WriteServiceInstanceObject(writer, serviceInstance.Guid.ToString(), serviceInstance.ServiceObjects[i], false);
                    }
                }
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        internal string GetServiceFolderChildren(Guid guid, String folderName)
        {
            return GetServiceFolderChildren(guid, folderName, false);
        }

        /// <summary>
        /// Returns the children of a folder named by its slash-separated path, in the same form
        /// that WriteServiceInstanceFolder puts after "@" in a folder id.
        /// </summary>
        internal string GetServiceFolderChildren(Guid guid, String folderName, bool updateParent)
        {
            ServiceExplorer smoExplorer = ServiceExplorer.Create(_managementServer.GetServiceExplorer(ServiceExplorerLevel.ServiceInstanceObjects));

            ServiceInstance serviceInstance = GetServiceInstance(guid, smoExplorer);

            serviceInstance.UpdateServiceObjects(_managementServer.GetServiceObjectCollection(serviceInstance.Guid));
            serviceInstance.UpdateServiceFolders(_managementServer.GetServiceFolders(serviceInstance.Guid));

            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                writer.WriteStartElement("nodes");
                Folder currFolder = null;
                // The first path segment is looked up among the instance's top-level folders, and
                // each later segment among the subfolders of the folder found before it. For
                // "A/B/C", the lookup goes A, then B inside A, then C inside B.
                foreach (String level in folderName.Split('/'))
                {
                    if (currFolder == null)
                    {
                        currFolder = serviceInstance.Folders[level];
                    }
                    else
                    {
                        currFolder = currFolder.Folders[level];
                    }

                }

                // With updateParent, the resolved folder is written first with isParent set.
                if (updateParent)
                {
                    WriteServiceInstanceFolder(writer, serviceInstance, currFolder, true);
                }

                if (currFolder.Folders.Count > 0)
                {
                    for (int i = 0; i < currFolder.Folders.Count; i++)
                    {
                        WriteServiceInstanceFolder(writer, serviceInstance, currFolder.Folders[i], false);
                    }
                }
                // Unlike the instance level, a folder writes its subfolders and then its service
                // objects, both in the same list.
                for (int t = 0; t < currFolder.ServiceObjects.Count; t++)
                {
                    WriteServiceInstanceObject(writer, serviceInstance.Guid.ToString(), currFolder.ServiceObjects[t], false);
                }

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

    }
}
