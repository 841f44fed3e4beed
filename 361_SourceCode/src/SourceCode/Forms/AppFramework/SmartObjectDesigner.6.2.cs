/*
 * Builds SmartObject associations from XML association descriptions and turns service instances,
 * folders and service objects into XML tree-node fragments. AddAssociation and EditAssociation
 * read an association navigator and load related definitions through _managementServer. They wire
 * links onto soDef, building a composite association SmartObject for many-to-many, and add changed
 * definitions to publishPackage. Each tree method creates a ServiceExplorer, finds the instance
 * and reloads its objects and folders from the server. It then writes "node" elements under a
 * "nodes" root through the three Write helpers, whose ids join a kind prefix, the instance guid
 * and, for folders and objects, a path or name after "@".
 */
#region Using Directives

using System;
using System.IO;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Xml;
using System.Xml.XPath;
using System.Configuration;

using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

#endregion

namespace SourceCode.Forms.AppFramework
{
    /// <exclude/>
    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Reads the name attribute, SoGuid, Dispname and AssocType, then branches on the type.
        /// Non-many-to-many links soDef to an existing SmartObject, or, for one-to-many with a
        /// NewProperty, to a reloaded definition extended with that property. Many-to-many builds a
        /// new association SmartObject joining soDef and the SoGuid target. serviceInstanceGuid is
        /// read only in the many-to-many branch.
        /// </summary>
        private void AddAssociation(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XPathNavigator association, string serviceInstanceGuid = null)
        {
            string assocName = association.GetAttribute("name", "");
            Guid soGuid = new Guid(association.SelectSingleNode("SoGuid").Value);
            string assocDisplayName = association.SelectSingleNode("Dispname").Value;
            AssociationType assocType = AssociationType.OneToOne;
            // Parsing ignores case after trimming, so " onetomany " yields OneToMany; text that
            // names no member makes Enum.Parse throw.
            assocType = (AssociationType)Enum.Parse(assocType.GetType(), association.SelectSingleNode("AssocType").Value.Trim(), true);
            if (assocType != AssociationType.ManyToMany)
            {
                SmartObjectDefinition newSoDef = null;
                // NewProperty is honoured only for one-to-many; for one-to-one it is ignored and
                // the existing association SmartObject is linked instead.
                if (assocType == AssociationType.OneToMany && association.SelectSingleNode("NewProperty") != null)
                {
                    // The target definition is fetched again by SoGuid so the new property can be
                    // added to it and the definition republished.
                    newSoDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soGuid));
                    XPathNavigator newProp = association.SelectSingleNode("NewProperty");
                    SmartPropertyDefinition newError = new SmartPropertyDefinition();
                    newError.Metadata.DisplayName = newProp.SelectSingleNode("Dispname").Value;
                    newError.Name = newProp.GetAttribute("name", "");
                    PropertyDefinitionType newErrorType = default(PropertyDefinitionType);
                    // The type text is trimmed, lowercased and stripped of "/" before a
                    // case-insensitive parse, so "A/B" is looked up as "ab"; an unknown name
                    // throws.
                    newErrorType = (PropertyDefinitionType)Enum.Parse(newErrorType.GetType(), newProp.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                    newError.Type = newErrorType;

                    // Number is stored as Decimal and Category as Text; every other parsed type is
                    // kept unchanged.
                    if (newError.Type == PropertyDefinitionType.Number)
                        newError.Type = PropertyDefinitionType.Decimal;
                    else if (newError.Type == PropertyDefinitionType.Category)
                        newError.Type = PropertyDefinitionType.Text;


                    newSoDef.AddSmartObjectProperties(newError);
                }

                var assocSO = AssociationSmartObject.Create(_managementServer.GetAssociationSmartObject(soGuid));

                // Each Props/Prop row pairs a property on the associated object (Name) with a
                // property on soDef (Map); both are looked up by property name.
                foreach (XPathNavigator prop in association.Select("Props/Prop"))
                {
                    string inputProp = prop.SelectSingleNode("Name").Value;
                    string outputProp = prop.SelectSingleNode("Map").Value;

                    if (newSoDef != null)
                    {
                        // With a new definition the link goes both ways: soDef gets assocType
                        // toward newSoDef, and newSoDef gets a one-to-one link back under the same
                        // name and display.
                        soDef.AddAssociation(newSoDef, newSoDef.Properties[inputProp], soDef.Properties[outputProp], assocType, assocName, new Display(assocDisplayName));
                        newSoDef.AddAssociation(soDef, soDef.Properties[outputProp], newSoDef.Properties[inputProp], AssociationType.OneToOne, assocName, new Display(assocDisplayName));

                        // newSoDef reaches the publish package only from inside this loop, so it
                        // is published only if at least one Props/Prop row exists.
                        publishPackage.SmartObjects.Add(newSoDef);
                    }
                    else
                    {
                        // Without a new property only soDef changes; the target is the association
                        // SmartObject loaded above, and nothing extra is published.
                        soDef.AddAssociation(assocSO, assocSO.Properties[inputProp], soDef.Properties[outputProp], assocType, assocName, new Display(assocDisplayName));
                    }
                }
            }
            else
            {
                //For time being just use a what is supposed to be the Default service instance guid since I dont use it below in the AssociationProperties tags for **M2M only**

                if (string.IsNullOrEmpty(serviceInstanceGuid))
                {
                    // A null or empty serviceInstanceGuid falls back to the
                    // DefaultServiceInstanceGuid app setting; if that setting is also missing, new
                    // Guid throws.
                    serviceInstanceGuid = ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"];
                }

                // The instance's "Default" create extender is the object the composite association
                // SmartObject is built from.
                var extObj = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(serviceInstanceGuid), ""))
                    .GetCreateExtender("Default");

                extObj.Metadata.DisplayName = association.SelectSingleNode("CompositeSoName").Value;
                // The system name is derived from the CompositeSoName display name, so the two
                // stay related.
                extObj.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(extObj.Metadata.DisplayName);

                // newSmo is the composite SmartObject that holds one key property per Props/Prop
                // row and joins soDef to targetSO.
                var newSmo = new SmartObjectDefinition();
                newSmo.Create(extObj, SmartObjectDefinitionType.Association);

                var targetSO = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(new Guid(association.SelectSingleNode("SoGuid").Value)));

                var atts = association.Select("Props/Prop");

                string sourceProp = "";
                string targetProp = "";

                // Each row adds one unique property to newSmo and links it one-to-one to soDef or
                // targetSO, chosen by comparing the row's SmartObject text with soDef's display
                // name.
                foreach (XPathNavigator att in atts)
                {
                    string propFor = att.SelectSingleNode("Dispname").Value;
                    string propTo = att.SelectSingleNode("Map").Value;
                    string propType = att.SelectSingleNode("Type").Value;

                    var newProp = new SmartPropertyDefinition();
                    // Both the system name and the display name of the new property come from the
                    // row's Dispname.
                    newProp.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(propFor);
                    newProp.Metadata.DisplayName = propFor;
                    PropertyDefinitionType newPropType = default(PropertyDefinitionType);
                    newPropType = (PropertyDefinitionType)Enum.Parse(newPropType.GetType(), propType.Trim().ToLower().Replace("/", ""), true);
                    newProp.Type = newPropType;

                    // Same type mapping as the one-to-many case: Number becomes Decimal and
                    // Category becomes Text.
                    if (newPropType == PropertyDefinitionType.Number)
                        newProp.Type = PropertyDefinitionType.Decimal;
					else if (newPropType == PropertyDefinitionType.Category)
						newProp.Type = PropertyDefinitionType.Text;

                    newProp.IsUnique = true;
                    newSmo.AddSmartObjectProperties(newProp);

                    SmartObjectDefinition associatedSmartObject;
                    // Matching is by display name, not by guid; the last row for each side decides
                    // sourceProp or targetProp.
                    if (att.SelectSingleNode("SmartObject").Value == soDef.Metadata.DisplayName)
                    {
                        associatedSmartObject = soDef;
                        sourceProp = propTo;
                    }
                    else
                    {
                        associatedSmartObject = targetSO;
                        targetProp = propTo;
                    }
                    // Link names join the two system names with "_", e.g. newSmo "X" and object
                    // "Y" give "X_Y", with display names joined by a space.
                    newSmo.AddAssociation(associatedSmartObject, associatedSmartObject.Properties[propTo], newProp, AssociationType.OneToOne,
                        newSmo.Name + "_" + associatedSmartObject.Name,
                        new Display(newSmo.Metadata.DisplayName + " " + associatedSmartObject.Metadata.DisplayName));
                }

                string newAssocName = targetSO.Name + "_" + soDef.Name;
                Display newAssocDisp = new Display(targetSO.Metadata.DisplayName + " " + soDef.Metadata.DisplayName);
                // Properties[0] and Properties[1] are the first two properties added in the loop,
                // so the order of the Props/Prop rows decides which key each direction uses. Both
                // directions share newAssocName and newAssocDisp.
                soDef.AddAssociation(targetSO, newSmo, targetSO.Properties[targetProp], soDef.Properties[sourceProp], newSmo.Properties[0], AssociationType.ManyToMany, newAssocName, newAssocDisp);
                targetSO.AddAssociation(soDef, newSmo, soDef.Properties[sourceProp], targetSO.Properties[targetProp], newSmo.Properties[1], AssociationType.ManyToMany, newAssocName, newAssocDisp);

                // targetSO and the composite object are published here; soDef is changed in place
                // and not added by this method.
                publishPackage.SmartObjects.Add(targetSO);
                publishPackage.SmartObjects.Add(newSmo);
            }
        }

        /// <summary>
        /// Rebuilds the association named by assoc's name attribute. Non-many-to-many types remove
        /// the old links and add them again the same way AddAssociation builds them. Many-to-many
        /// only reloads the composite SmartObject by CompositeSoGuid, sets its display name from
        /// CompositeSoName and publishes it.
        /// </summary>
        private void EditAssociation(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XPathNavigator assoc)
        {
            string assocName = assoc.GetAttribute("name", "");
            Guid soGuid = new Guid(assoc.SelectSingleNode("SoGuid").Value);
            string assocDisplayName = assoc.SelectSingleNode("Dispname").Value;
            AssociationType assocType = AssociationType.OneToOne;
            assocType = (AssociationType)Enum.Parse(assocType.GetType(), assoc.SelectSingleNode("AssocType").Value.Trim(), true);
            if (assocType != AssociationType.ManyToMany)
            {
                SmartObjectDefinition newSoDef = null;
                if (assocType == AssociationType.OneToMany && assoc.SelectSingleNode("NewProperty") != null)
                {
                    newSoDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soGuid));
                    XPathNavigator newProp = assoc.SelectSingleNode("NewProperty");
                    SmartPropertyDefinition newError = new SmartPropertyDefinition();

                    newError.Metadata.DisplayName = newProp.SelectSingleNode("Dispname").Value;
                    newError.Name = newProp.GetAttribute("name", "");
                    PropertyDefinitionType newErrorType = default(PropertyDefinitionType);
                    // The parsed type is assigned as is; unlike AddAssociation, no Number or
                    // Category mapping is applied.
                    newErrorType = (PropertyDefinitionType)Enum.Parse(newErrorType.GetType(), newProp.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                    newError.Type = newErrorType;
                    // The property is added through the Properties collection rather than
                    // AddSmartObjectProperties.
                    newSoDef.Properties.Add(newError);
                }

                var assocSO = AssociationSmartObject.Create(_managementServer.GetAssociationSmartObject(soGuid));

                // The old association is removed once, before it is re-added under the same name.
                soDef.RemoveAssociation(soDef.Associations[assocName], false, false);
                // The old reverse link on newSoDef is removed once, before it is rebuilt with that name.
                if (newSoDef != null)
                    newSoDef.RemoveAssociation(newSoDef.Associations[assocName], false, false);

                // The old links are removed before this loop, so if there are no Props/Prop rows
                // the association is left removed and nothing is re-added.
                foreach (XPathNavigator prop in assoc.Select("Props/Prop"))
                {
                    string inputProp = prop.SelectSingleNode("Name").Value;
                    string outputProp = prop.SelectSingleNode("Map").Value;

                    if (newSoDef != null)
                    {
                        soDef.AddAssociation(newSoDef, newSoDef.Properties[inputProp], soDef.Properties[outputProp], assocType, assocName, new Display(assocDisplayName));

                        newSoDef.AddAssociation(soDef, soDef.Properties[outputProp], newSoDef.Properties[inputProp], AssociationType.OneToOne, assocName, new Display(assocDisplayName));

                        publishPackage.SmartObjects.Add(newSoDef);
                    }
                    else
                    {
                        soDef.AddAssociation(assocSO, assocSO.Properties[inputProp], soDef.Properties[outputProp], assocType, assocName, new Display(assocDisplayName));
                    }
                }
            }
            else
            {
                // The composite object is fetched as an association SmartObject; only its display
                // name is changed before publishing.
                var compSO = SmartObjectDefinition.Create(_managementServer.GetAssociationSmartObject(new Guid(assoc.SelectSingleNode("CompositeSoGuid").Value)));
                compSO.Metadata.DisplayName = assoc.SelectSingleNode("CompositeSoName").Value;

                publishPackage.SmartObjects.Add(compSO);
            }
        }

        #region Service Instance

        /// <summary>
        /// Writes one self-closing node for a service instance. The id is "svc_" plus the guid,
        /// haschildren is always "true", and isParent appears only when isParent is true.
        /// </summary>
        private void WriteServiceIntance(XmlWriter writer, ServiceInstance serviceInstance, bool isParent)
        {
            writer.WriteStartElement("node");
            writer.WriteAttributeString("id", "svc_" + serviceInstance.Guid);
            writer.WriteAttributeString("text", serviceInstance.Metadata.DisplayName);
            writer.WriteAttributeString("haschildren", "true");
            writer.WriteAttributeString("icon", "svcInst");
            // The instance attribute carries the guid explicitly lowercased.
            writer.WriteAttributeString("instance", serviceInstance.Guid.ToString().ToLower());
            if (isParent)
            {
                writer.WriteAttributeString("isParent", "true");
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one self-closing folder node whose id holds the instance guid and the folder's
        /// full path after "@".
        /// </summary>
        private void WriteServiceInstanceFolder(XmlWriter writer, ServiceInstance instance, Folder folder, bool isParent)
        {
            writer.WriteStartElement("node");

            System.Text.StringBuilder folderPath = new System.Text.StringBuilder();
            folderPath.Append(folder.Name);

            // Walks ParentFolder links up to the root, prepending each name: folder C under B
            // under A gives "A/B/C", the same "/"-separated form GetServiceFolderChildren splits.
            Folder parentFolder = folder.ParentFolder;
            while (parentFolder != null)
            {
                folderPath.Insert(0, parentFolder.Name + "/");
                parentFolder = parentFolder.ParentFolder;
            }

            writer.WriteAttributeString("id", "svcFolder_" + instance.Guid + "@" + folderPath.ToString());
            writer.WriteAttributeString("text", folder.Metadata.DisplayName);
            // haschildren is true when the folder holds any service objects or subfolders, written
            // as lowercase "true" or "false".
            bool hasChildren = folder.ServiceObjects.Count > 0 || folder.Folders.Count > 0;
            writer.WriteAttributeString("haschildren", hasChildren.ToString().ToLower());
            writer.WriteAttributeString("icon", "svcFolder");
            if (isParent)
            {
                writer.WriteAttributeString("isParent", "true");
            }
            writer.WriteEndElement();
        }

        private void WriteServiceInstanceObject(XmlWriter writer, string instanceId, ServiceObject so, bool isParent)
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
        /// Lists every instance of every service as one flat "nodes" fragment with no parent
        /// marker; folders and objects are not loaded here.
        /// </summary>
        internal string GetServiceInstances()
        {
            ServiceExplorer explorer = ServiceExplorer.Create(this._managementServer.GetServiceExplorer(ServiceExplorerLevel.All));
            System.Text.StringBuilder treeXml = new System.Text.StringBuilder();

            using (XmlWriter writer = XmlHelper.CreateXmlWriter(treeXml))
            {
                writer.WriteStartElement("nodes");

                for (int i = 0; i < explorer.Services.Count; ++i)
                {
                    for (int j = 0; j < explorer.Services[i].ServiceInstances.Count; ++j)
                    {
                        this.WriteServiceIntance(writer, explorer.Services[i].ServiceInstances[j], false);
                    }
                }

                writer.WriteEndElement();
            }

            return treeXml.ToString();
        }

        internal string GetServiceObjects(Guid guid)
        {
            // Same as the two-argument overload, without writing the instance node itself.
            return this.GetServiceObjects(guid, false);
        }

        /// <summary>
        /// Returns the children of one instance. If it has any top-level folders, only those
        /// folders are written; otherwise its service objects are written. With updateParent, the
        /// instance node is written first, marked isParent.
        /// </summary>
        internal string GetServiceObjects(Guid guid, bool updateParent)
        {
            ServiceExplorer explorer = ServiceExplorer.Create(this._managementServer.GetServiceExplorer(ServiceExplorerLevel.All));
            ServiceInstance instance = this.GetServiceInstance(guid, explorer);

            // Objects and folders are reloaded from the server for this instance before the child
            // nodes are written from them.
            instance.UpdateServiceObjects(this._managementServer.GetServiceObjectCollection(instance.Guid));
            instance.UpdateServiceFolders(this._managementServer.GetServiceFolders(instance.Guid));

            System.Text.StringBuilder treeXml = new System.Text.StringBuilder();

            //Load the children nodes
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(treeXml))
            {
                writer.WriteStartElement("nodes");

                var hasFolders = false;

                if (updateParent)
                {
                    this.WriteServiceIntance(writer, instance, true);
                }

                //Write out the folders
                if (instance.Folders.Count > 0)
                {
                    hasFolders = true;
                    for (var i = 0; i < instance.Folders.Count; i++)
                    {
                        this.WriteServiceInstanceFolder(writer, instance, instance.Folders[i], false);
                    }
                }

                // Because objects are skipped whenever folders exist, an instance with both shows
                // only its folders at this level.
                if (!hasFolders)
                {
                    //Write out the Service Instance Objects
                    for (var i = 0; i < instance.ServiceObjects.Count; i++)
                    {
                        this.WriteServiceInstanceObject(writer, instance.Guid.ToString(), instance.ServiceObjects[i], false);
                    }
                }

                writer.WriteEndElement();
            }

            return treeXml.ToString();
        }

        /// <summary>
        /// Retrieves pertinent information for Service Objects contained within
        /// the specified Service Instance's folder structure for editing in Designer.
        /// </summary>
        /// <param name="guid">The Service Instance guid.</param>
        /// <param name="folderName">The Service Instance Folder name.</param>
        /// <returns>An XML fragment of information about chld nodes contained at folderName.</returns>
        internal string GetServiceFolderChildren(Guid guid, string folderName)
        {
            // Same as the three-argument overload, without writing the folder node itself.
            return this.GetServiceFolderChildren(guid, folderName, false);
        }

        /// <summary>
        /// Retrieves pertinent information for Service Objects contained within
        /// the specified Service Instance's folder structure for editing in Designer.
        /// </summary>
        /// <param name="guid">The Service Instance guid.</param>
        /// <param name="folderName">The Service Instance Folder name.</param>
        /// <param name="updateParent">is the node the parent we are updating or not.</param>
        /// <returns>An XML fragment of information about chld nodes contained at folderName.</returns>
        internal string GetServiceFolderChildren(Guid guid, string folderName, bool updateParent)
        {
            var explorer = ServiceExplorer.Create(this._managementServer.GetServiceExplorer(ServiceExplorerLevel.All));
            var instance = this.GetServiceInstance(guid, explorer);

            instance.UpdateServiceObjects(this._managementServer.GetServiceObjectCollection(instance.Guid));
            instance.UpdateServiceFolders(this._managementServer.GetServiceFolders(instance.Guid));

            System.Text.StringBuilder treeXml = new System.Text.StringBuilder();

            //Loop through folder tree to get to the list of objects in that folder.
            var folderStructure = folderName.Split('/');
            // folderName is resolved from the instance's top folders downward, e.g. "A/B" takes
            // instance.Folders["A"] and then its Folders["B"].
            Folder folde = null;
            foreach (var name in folderStructure)
            {
                if (folde == null)
                    folde = instance.Folders[name];
                else
                    folde = folde.Folders[name];
            }

            //Load the children nodes
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(treeXml))
            {
                writer.WriteStartElement("nodes");

                if (updateParent)
                {
                    // With updateParent the resolved folder itself is written first, marked
                    // isParent.
                    this.WriteServiceInstanceFolder(writer, instance, folde, true);
                }

                //Write out the child  folders
                if (folde.Folders.Count > 0)
                {
                    // Unlike the instance level, both child folders and service objects are
                    // written here, folders first.
                    for (var i = 0; i < folde.Folders.Count; i++)
                    {
                        this.WriteServiceInstanceFolder(writer, instance, folde.Folders[i], false);
                    }
                }
                //Write out the Service Instance Objects
                for (var i = 0; i < folde.ServiceObjects.Count; i++)
                {
                    // Object ids use the instance guid, not the folder path, so they match the ids
                    // written at the instance level.
                    this.WriteServiceInstanceObject(writer, instance.Guid.ToString(), folde.ServiceObjects[i], false);
                }
                writer.WriteEndElement();
            }
            return treeXml.ToString();
        }
        #endregion
    }
}
