/*
 * Applies designer XML for a SmartObject's methods, parameters and properties to authoring
 * definitions, and reads or writes association data through _managementServer. Every
 * SetMethodDetails overload ends in the five-argument one. That overload copies method metadata,
 * reconciles parameters through DoParameters, clears execution-block mappings, calls
 * MapServiceMethod, and then either rebuilds joins with DoServiceJoins or restores them with
 * PreserveJoinDetails. UpdateAssociations handles deleted, then edited, then added associations.
 * Removing a composite association publishes each related SmartObject straight away, not through
 * the package passed in.
 */
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Acts only when the method type is already Composite, which SetMethodDetails sets before
        /// calling here. Each SvcLink names two Svc elements, and their execBlock attributes tie
        /// each join end to a named execution block.
        /// </summary>
        private void DoServiceJoins(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator methodXml)
        {
            if (method.Type == MethodDefinitionType.Composite)
            {
                System.Xml.XPath.XPathNodeIterator joinsXml = methodXml.Select("SvcLinks/SvcLink");
                // Existing join details are cleared before the SvcLinks are read, so the join list
                // reflects only the current XML.
                method.ClearServiceJoinDetails();
                ServiceJoinDetails joinContainer = method.JoinDetails;

                foreach (System.Xml.XPath.XPathNavigator joinXml in joinsXml)
                {
                    // The Svc1/Svc2 names are encoded by XmlHelper before they go into the
                    // predicate. If no Svc element matches, the navigator is null and the
                    // GetAttribute call below throws.
                    System.Xml.XPath.XPathNavigator service1Xml = methodXml.SelectSingleNode("Svcs/Svc[@name=" + XmlHelper.XPathParameterEncode(joinXml.GetAttribute("Svc1", "")) + "]");
                    System.Xml.XPath.XPathNavigator service2Xml = methodXml.SelectSingleNode("Svcs/Svc[@name=" + XmlHelper.XPathParameterEncode(joinXml.GetAttribute("Svc2", "")) + "]");

                    string execBlockName1 = service1Xml.GetAttribute("execBlock", "");
                    string execBlockName2 = service2Xml.GetAttribute("execBlock", "");

                    ServiceObjectPropertyCollection service1Props;
                    ServiceObjectPropertyCollection service2Props;
                    ServiceObject serviceObject1 = this.GetServiceObjectFromServer(service1Xml, joinXml, method, execBlockName1, out service1Props);
                    ServiceObject serviceObject2 = this.GetServiceObjectFromServer(service2Xml, joinXml, method, execBlockName2, out service2Props);

                    // Only the first link processed sets the container's From. Later links add
                    // joins but never change it.
                    if (joinContainer.From == null)
                        joinContainer.From = serviceObject1;

                    ServiceJoin join = new ServiceJoin();
                    joinContainer.ServiceJoins.Add(join);
                    join.From = serviceObject1;
                    join.To = serviceObject2;
                    join.FromResultName = execBlockName1;
                    join.ToResultName = execBlockName2;

                    string joinType = joinXml.GetAttribute("Type", "");
                    // The match is exact and case-sensitive: "leftouter" gives LeftOuter with
                    // Filter, while a missing Type (empty string), "LeftOuter" or any other value
                    // falls to an Inner Mapping join.
                    switch (joinType)
                    {
                        case "leftouter":
                            join.JoinScope = ServiceJoinScope.LeftOuter;
                            join.JoinType = ServiceJoinType.Filter;
                            break;
                        case "rightouter":
                            join.JoinScope = ServiceJoinScope.RightOuter;
                            join.JoinType = ServiceJoinType.Filter;
                            break;
                        case "fullouter":
                            join.JoinScope = ServiceJoinScope.FullOuter;
                            join.JoinType = ServiceJoinType.Filter;
                            break;
                        default:
                            join.JoinScope = ServiceJoinScope.Inner;
                            join.JoinType = ServiceJoinType.Mapping;
                            break;
                    }

                    System.Xml.XPath.XPathNodeIterator mappings = joinXml.Select("Mappings/Prop");
                    // The counter names conditions in document order, so the third Prop becomes
                    // "mapping_2".
                    int index = 0;
                    foreach (System.Xml.XPath.XPathNavigator prop in mappings)
                    {
                        // The Svc2-side property is passed before the Svc1-side one. Both are
                        // looked up by name in the property collections fetched from the server.
                        join.AddCondition("mapping_" + index, service2Props[prop.GetAttribute("Svc2", "")], service1Props[prop.GetAttribute("Svc1", "")]);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the service instance GUID and service object name from the Svc element and loads
        /// that service object from the server to supply its properties through the out parameter.
        /// The object returned, though, is the first service object of the method's execution block
        /// named by exec.
        /// </summary>
        private ServiceObject GetServiceObjectFromServer(System.Xml.XPath.XPathNavigator execBlockNode, System.Xml.XPath.XPathNavigator node, SmartMethodDefinition method, string exec, out ServiceObjectPropertyCollection properties)
        {
            string svcInst = execBlockNode.SelectSingleNode("SvcInst").Value;
            string svcObj = execBlockNode.SelectSingleNode("SvcObj").Value;
            string svcMethod = execBlockNode.SelectSingleNode("SvcMethod").Value;

            // new Guid throws FormatException when SvcInst is not a GUID string.
            ServiceObject svcObject = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new System.Guid(svcInst), svcObj)).ServiceObjects[svcObj];
            properties = svcObject.Properties;
            return method.ExecutionBlocks[exec].ServiceInstance.ServiceObjects[0];
        }

        /// <summary>
        /// Runs three passes: delete, add, then edit. The delete pass checks against the XmlNode
        /// copy, counting every Param not marked added. The add and edit passes read from the
        /// navigator.
        /// </summary>
        private void DoParameters(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator paramsXml, System.Xml.XmlNode paramsXmlDoc)
        {
            System.Xml.XmlNodeList originalParams = paramsXmlDoc.SelectNodes("Param[@status != 'added']");

            // delete removed params
            for (int index = 0; index < method.Parameters.Count; index++)
            {
                // A parameter is kept only if some original Param has the same name. Each Param
                // must carry a name attribute, or the lookup throws.
                string paramName = method.Parameters[index].Name;
                bool found = false;
                for (int pindex = 0; pindex < originalParams.Count; pindex++)
                {
                    if (originalParams.Item(pindex).Attributes["name"].Value == paramName)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // DeleteParamFromSO gets the name before the definition is removed from the
                    // collection.
                    DeleteParamFromSO(paramName, method);
                    method.Parameters.Remove(method.Parameters[index]);
                    // Stepping back keeps the element that shifted into this slot from being
                    // skipped. With [a,b,c] and b missing, b is removed at 1, index goes to 0 and
                    // then to 1, which is now c.
                    index--;
                }
            }

            // add new params
            System.Xml.XPath.XPathNodeIterator parameters = paramsXml.Select("Param[@status = 'added']");
            foreach (System.Xml.XPath.XPathNavigator param in parameters)
            {
                SmartMethodParameterDefinition mpD = new SmartMethodParameterDefinition();
                mpD.Name = param.GetAttribute("name", "");
                var requiredAttributeValue = param.GetAttribute("required", "");
                // The required attribute is optional. When it is absent or empty, UserRequired
                // keeps its current value. Otherwise it is parsed ignoring case, and an unknown
                // value throws.
                if (!String.IsNullOrEmpty(requiredAttributeValue))
                {
                    RequiredType required = (RequiredType)Enum.Parse(typeof(RequiredType), requiredAttributeValue, true);
                    mpD.UserRequired = required;
                }
                mpD.Metadata.DisplayName = param.SelectSingleNode("Dispname").Value;
                mpD.Metadata.Description = param.SelectSingleNode("Desc").Value;
                PropertyDefinitionType paramType = PropertyDefinitionType.Unknown;
                // The text is trimmed, lower-cased and stripped of slashes before a
                // case-insensitive parse, so " Yes/No " becomes "yesno". Text matching no member
                // throws ArgumentException, and the Unknown start value is always replaced.
                paramType = (PropertyDefinitionType)Enum.Parse(paramType.GetType(), param.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                mpD.Type = paramType;
                method.Parameters.Add(mpD);
            }

            // edit existing params
            System.Xml.XPath.XPathNodeIterator eparameters = paramsXml.Select("Param[@status = 'edited']");
            foreach (System.Xml.XPath.XPathNavigator param in eparameters)
            {
                // Edited parameters are found by name, so only display name, description and type
                // change; name and UserRequired are left as they are.
                SmartMethodParameterDefinition mpD = method.Parameters[param.GetAttribute("name", "")];
                mpD.Metadata.DisplayName = param.SelectSingleNode("Dispname").Value;
                mpD.Metadata.Description = param.SelectSingleNode("Desc").Value;
                PropertyDefinitionType paramType = PropertyDefinitionType.Unknown;
                paramType = (PropertyDefinitionType)Enum.Parse(paramType.GetType(), param.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                mpD.Type = paramType;
            }
        }

        private void SetMethodDetails(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator soMethod, System.Xml.XmlNode soMethodXml)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, null, false);
        }

        private void SetMethodDetails(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator soMethod, System.Xml.XmlNode soMethodXml, SmartMethodDefinition preservedMethod)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, preservedMethod, true);
        }

        private void SetMethodDetails(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator soMethod, System.Xml.XmlNode soMethodXml, bool preserveJoin)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, null, preserveJoin);
        }

        /// <summary>
        /// preservedMethod null with preserveJoin false rebuilds joins from the XML. Null with true
        /// restores them from a clone taken on entry. A non-null preservedMethod restores them from
        /// that method.
        /// </summary>
        private void SetMethodDetails(SmartMethodDefinition method, System.Xml.XPath.XPathNavigator soMethod, System.Xml.XmlNode soMethodXml, SmartMethodDefinition preservedMethod, bool preserveJoin)
        {
            SmartMethodDefinition clone = null;
            // The clone has to be taken before any field is overwritten so it still holds the
            // joins as they were.
            if (preservedMethod == null && preserveJoin)
                clone = method.Clone<SmartMethodDefinition>();

            method.Metadata.DisplayName = soMethod.SelectSingleNode("Dispname").Value;
            method.Metadata.Description = soMethod.SelectSingleNode("Desc").Value;
            MethodDefinitionType methodType = MethodDefinitionType.Unknown;
            // Type is set here, before the join step, because DoServiceJoins acts only on
            // Composite methods.
            methodType = (MethodDefinitionType)Enum.Parse(methodType.GetType(), soMethod.SelectSingleNode("Type").Value.Trim(), true);
            method.Type = methodType;
            TransactionType transType = TransactionType.TransactionRequired;
            transType = (TransactionType)Enum.Parse(transType.GetType(), soMethod.SelectSingleNode("Transaction").Value.Trim(), true);
            method.Transaction = transType;
            // Parameters are reconciled before mappings are rebuilt, so MapServiceMethod sees the
            // final parameter set.
            DoParameters(method, soMethod.SelectSingleNode("Params"), soMethodXml.SelectSingleNode("Params"));

            // clear mapping
            for (int index = method.ExecutionBlocks.Count - 1; index >= 0; index--){
                method.RemoveMapping(method.ExecutionBlocks[index].ServiceInstance.ServiceObjects[0].Methods[0]);
            }

            MapServiceMethod(method, soMethod);

            if (preservedMethod == null && !preserveJoin)
                DoServiceJoins(method, soMethod);
            else if (preservedMethod == null && preserveJoin)
                PreserveJoinDetails(method, clone);
            else
                PreserveJoinDetails(method, preservedMethod);
        }

        /// <summary>
        /// Copies display name, description and type from a Prop element. The Text start value for
        /// the type is always replaced by the parse, which uses the same slash-stripping as
        /// parameter types.
        /// </summary>
        private void SetPropertiesDetails(SmartPropertyDefinition soProp, System.Xml.XPath.XPathNavigator prop)
        {
            soProp.Metadata.DisplayName = prop.SelectSingleNode("Dispname").Value;
            soProp.Metadata.Description = prop.SelectSingleNode("Desc").Value;
            PropertyDefinitionType propType = PropertyDefinitionType.Text;
            propType = (PropertyDefinitionType)Enum.Parse(propType.GetType(), prop.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
            soProp.Type = propType;
            // InnerXml is compared to "true" ignoring case under the invariant culture. "True" or
            // "TRUE" sets the flag, and anything else, including empty, clears it.
            if (String.Compare(prop.SelectSingleNode("Key").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
                soProp.IsUnique = true;
            else
                soProp.IsUnique = false;

            if (String.Compare(prop.SelectSingleNode("Required").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
                soProp.UserRequired = true;
            else
                soProp.UserRequired = false;
        }

        /// <summary>
        /// Loads the current definition by GUID, changes only its display name and publishes it
        /// alone. The category is read first and reapplied, so the object is deployed under the
        /// path it already has.
        /// </summary>
        internal void RenameSmartObject(Guid guid, string displayName)
        {
            ValidateName(displayName, () => GetErrorMessage());
            var category = new CategoryHelper(_managementServer.Connection).GetObjectCategory(guid);
            var SO = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, guid));
            SO.DisplayName = displayName;
            SetDeploymentCategory(SO, category.Path);
            var publishPackage = new SmartObjectDefinitionsPublish();
            publishPackage.SmartObjects.Add(SO);
            _managementServer.PublishSmartObjects(publishPackage.ToPublishXml());
        }

        /// <summary>
        /// Builds an XML string that describes a SmartObject and its properties. When the server
        /// returns no info, the result is an empty SmartObject element with no attributes.
        /// </summary>
        internal string LoadAssocSo(Guid smartObjectGuid)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
            {
                SmartObjectInfo so = _managementServer.GetSmartObjectInfo(smartObjectGuid);
                writer.WriteStartElement("SmartObject");
                if (so != null)
                {
                    writer.WriteAttributeString("guid", smartObjectGuid.ToString());
                    writer.WriteAttributeString("name", so.Name);
                    // "TRUE" when the object has any service elements, otherwise "FALSE".
                    // ToUpperInvariant fixes the casing.
                    writer.WriteAttributeString("extend", (so.Metadata.ServiceElements.Count > 0).ToString().ToUpperInvariant());
                    writer.WriteElementString("Dispname", so.Metadata.DisplayName);
                    writer.WriteElementString("Desc", so.Metadata.Description);
                    writer.WriteStartElement("Props");
                    for (int i = 0; i < so.Properties.Count; i++)
                    {
                        writer.WriteStartElement("Prop");
                        writer.WriteAttributeString("name", so.Properties[i].Name);
                        writer.WriteElementString("Dispname", so.Properties[i].Metadata.DisplayName);
                        writer.WriteElementString("Type", so.Properties[i].Type.ToString());
                        // Key is written as Boolean.ToString, giving "True" or "False".
                        writer.WriteElementString("Key", so.Properties[i].IsUnique.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // The builder is read after the using block disposes the writer, so all buffered
            // output, including the closing element, is in it.
            return sb.ToString();
        }

        /// <summary>
        /// Hands each Assoc node to AddAssociation, with the same default service instance GUID for
        /// all of them.
        /// </summary>
        private void CreateAssociations(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, System.Xml.XPath.XPathNodeIterator Associations, string defaultServiceInstanceGuid = null)
        {
            foreach (System.Xml.XPath.XPathNavigator assoc in Associations)
            {
                this.AddAssociation(publishPackage, soDef, assoc, defaultServiceInstanceGuid);
            }
        }

        /// <summary>
        /// Deletions run first, so edits and additions work on a definition without the removed
        /// associations.
        /// </summary>
        private void UpdateAssociations(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XmlDocument xdoc, string serviceInstanceGuid = null)
        {
            XPathNavigator navigator = xdoc.CreateNavigator();

            // For each deleted entry, the association with the same name is found in soDef. An
            // empty CompositeAssociation means it has no composite link.
            XmlNodeList originalAssocs = xdoc.SelectNodes("SmartObject/Assocs/Assoc[@status = 'deleted']");
            for (int index = 0; index < originalAssocs.Count; index++)
            {
                string assocName = string.Empty;
                for (var i = 0; i < soDef.Associations.Count; i++)
                {
                    string association = soDef.Associations[i].Name;
                    if (originalAssocs.Item(index).Attributes["name"].Value == association)
                    {
                        assocName = soDef.Associations[i].CompositeAssociation;
                        if (assocName != "")
                        {
                            // Each association sharing the composite name has its related
                            // SmartObject loaded from the server. The composite association is
                            // removed from it, and it is republished under its existing category
                            // in a package of its own.
                            for (int j = 0; j < soDef.Associations.Count; j++)
                            {
                                if (assocName == soDef.Associations[j].CompositeAssociation)
                                {
                                    var relatedSo = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soDef.Associations[j].SmartObjectName));
                                    for (int relatedj = 0; relatedj < relatedSo.Associations.Count; relatedj++)
                                    {
                                        if (relatedSo.Associations[relatedj].Name == assocName)
                                        {
                                            relatedSo.RemoveAssociation(relatedSo.Associations[relatedj], false, false);
                                        }
                                    }
                                    var category = new CategoryHelper(_managementServer.Connection).GetObjectCategory(relatedSo.Guid);
                                    SetDeploymentCategory(relatedSo, category.Path);
                                    var relatedSmartObjectsPublishPackage = new SmartObjectDefinitionsPublish();
                                    relatedSmartObjectsPublishPackage.SmartObjects.Add(relatedSo);
                                    _managementServer.PublishSmartObjects(relatedSmartObjectsPublishPackage.ToPublishXml());
                                }
                            }
                        }
                        // The break is needed because removal shifts the collection, so index i no
                        // longer points at the same association.
                        soDef.RemoveAssociation(soDef.Associations[i], false, false);
                        break;
                    }
                }
            }

            // Edited and added associations go into the caller's publishPackage rather than being
            // published here. Added ones get serviceInstanceGuid as their default.
            XPathNodeIterator editedAssocs = navigator.Select("SmartObject/Assocs/Assoc[@status = 'edited']");
            foreach (XPathNavigator assoc in editedAssocs)
            {
                this.EditAssociation(publishPackage, soDef, assoc);
            }

            XPathNodeIterator addedAssocs = navigator.Select("SmartObject/Assocs/Assoc[@status = 'added']");
            foreach (XPathNavigator assoc in addedAssocs)
            {
                this.AddAssociation(publishPackage, soDef, assoc, serviceInstanceGuid);
            }
        }
    }
}
