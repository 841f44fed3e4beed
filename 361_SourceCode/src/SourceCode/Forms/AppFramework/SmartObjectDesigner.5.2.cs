/*
 * Applies designer XML that describes SmartObject methods, parameters, properties and associations
 * to authoring definitions, and reads or republishes definitions through the server connection in
 * _managementServer. SetMethodDetails drives the method path: it copies method metadata, runs
 * DoParameters, strips the existing service mappings, calls MapServiceMethod, and then either
 * rebuilds the join details from the XML with DoServiceJoins or restores them from a preserved
 * copy. Changes in the XML are marked by a status attribute such as 'added', 'edited' or
 * 'deleted', and the parameter and association passes handle removals before additions.
 * RenameSmartObject and UpdateAssociations publish definitions back under their current category
 * path.
 */
namespace SourceCode.Forms.AppFramework
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;

    using SourceCode.Forms.Utilities;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Management;

    public partial class SmartObjectDesigner : IDisposable
    {
        /// <summary>
        /// Rebuilds a join method's ServiceJoins from the SvcLinks in the method XML. It reads the
        /// execution blocks from method.ExecutionBlocks, so MapServiceMethod must already have run,
        /// as it does in SetMethodDetails.
        /// </summary>
        private void DoServiceJoins(SmartMethodDefinition method, XPathNavigator methodXml)
        {
            // Methods of any other type keep their join details untouched.
            if (method.Type != MethodDefinitionType.Join) return;

            XPathNodeIterator links = methodXml.Select("SvcLinks/SvcLink");
            // Existing joins are cleared first so that a repeated save does not add each link
            // twice.
            method.ClearServiceJoinDetails();
            ServiceJoinDetails joinDetails = method.JoinDetails;            
            foreach (XPathNavigator link in links)
            {
                //Get to and from service refs
                XPathNavigator fromMethods = methodXml.SelectSingleNode("Svcs/Svc[@name=" + XmlHelper.XPathParameterEncode(link.GetAttribute("Svc1", string.Empty)) + "]");
                // Each link names its two sides through its Svc1 and Svc2 attributes, and each
                // name is looked up among the Svc elements. The names are encoded before they go
                // into the XPath filter.
                XPathNavigator toMethods = methodXml.SelectSingleNode("Svcs/Svc[@name=" + XmlHelper.XPathParameterEncode(link.GetAttribute("Svc2", string.Empty)) + "]");

                // The execBlock attribute is both the key into method.ExecutionBlocks and the
                // result name stored on the join.
                string fromExec = fromMethods.GetAttribute("execBlock", string.Empty);
                string toExec = toMethods.GetAttribute("execBlock", string.Empty);

                //Load the SOs
                ServiceObjectPropertyCollection fromProperties, toProperties;
                // The out property collections come from a fresh server copy of the service object
                // and are used only to resolve the mapping properties by name.
                ServiceObject fromServiceObject = GetServiceObjectFromServer(fromMethods, link, method, fromExec, out fromProperties);
                ServiceObject toServiceObject = GetServiceObjectFromServer(toMethods, link, method, toExec, out toProperties);

                //Set join details
                if (joinDetails.From == null)
                {
                    // Only the first link sets the overall From object, so with links A→B and B→C,
                    // From stays A.
                    joinDetails.From = fromServiceObject;
                }

                //Create service join
                ServiceJoin sj = new ServiceJoin();
                // The join is added to the collection before its fields are set, so the object in
                // the collection is the one that gets configured.
                joinDetails.ServiceJoins.Add(sj);
                sj.From = fromServiceObject;
                sj.To = toServiceObject;
                sj.FromResultName = fromExec;
                sj.ToResultName = toExec;

                //Set join details
                string Type = link.GetAttribute("Type", string.Empty);
                // The match is case-sensitive, so any other value, including a missing attribute
                // (an empty string) or "LeftOuter", falls to an inner join.
                switch (Type)
                {
                    case "leftouter":
                        sj.JoinScope = ServiceJoinScope.Left;
                        sj.JoinType = ServiceJoinType.Outer;
                        break;
                    case "rightouter":
                        sj.JoinScope = ServiceJoinScope.Right;
                        sj.JoinType = ServiceJoinType.Outer;
                        break;
                    case "fullouter":
                        sj.JoinScope = ServiceJoinScope.Full;
                        sj.JoinType = ServiceJoinType.Outer;
                        break;
                    default:
                        sj.JoinScope = ServiceJoinScope.Inner;
                        sj.JoinType = ServiceJoinType.Inner;
                        break;
                }

                // Each Prop mapping becomes one join condition that pairs a property on the To
                // side with a property on the From side.
                XPathNodeIterator links2 = link.Select("Mappings/Prop");
                int x = 0;
                foreach (XPathNavigator link2 in links2)
                {
                    // Conditions are named from a running counter, so three mappings give
                    // mapping_0, mapping_1 and mapping_2. The To property is passed before the
                    // From property.
                    sj.AddCondition(Convert.ToString("mapping_", CultureInfo.InvariantCulture) + Convert.ToString(x, CultureInfo.InvariantCulture), toProperties[link2.GetAttribute("Svc2", string.Empty)], fromProperties[link2.GetAttribute("Svc1", string.Empty)]);
                    x++;
                }
            }
        }

        /// <summary>
        /// Loads the service object named by SvcObj from the service instance with the GUID in
        /// SvcInst, and returns that object's properties through the out parameter. The returned
        /// object is a different one: the first service object of the method's execution block
        /// named exec.
        /// </summary>
        private ServiceObject GetServiceObjectFromServer(XPathNavigator execBlockNode, XPathNavigator node, SmartMethodDefinition method, string exec, out ServiceObjectPropertyCollection properties)
        {
            string svcGuid = execBlockNode.SelectSingleNode("SvcInst").Value;
            string svcObj = execBlockNode.SelectSingleNode("SvcObj").Value;
            string svcMeth = execBlockNode.SelectSingleNode("SvcMethod").Value;
            // new Guid throws a FormatException if SvcInst does not hold a GUID, and the object is
            // then picked from the instance by its SvcObj name.
            ServiceObject svcObject = ServiceInstance.Create(this._managementServer.GetServiceInstanceForExtend(new Guid(svcGuid), svcObj)).ServiceObjects[svcObj];
            properties = svcObject.Properties;
            return method.ExecutionBlocks[exec].ServiceInstance.ServiceObjects[0];
        }

        /// <summary>
        /// Synchronises method.Parameters with the Params XML in three passes: delete, add, then
        /// edit.
        /// </summary>
        private void DoParameters(SmartMethodDefinition method, XPathNavigator paramsXml, XmlNode paramsXmlDoc)
        {
            // Under XPath comparison rules, only Param elements that carry a status attribute
            // other than 'added' match here. A Param with no status attribute counts as absent.
            XmlNodeList temp = paramsXmlDoc.SelectNodes("Param[@status != 'added']");
            // The delete pass has to run before the add pass. Newly added parameters are excluded
            // from temp, so adding them first would get them removed again straight away.
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                string paramName = method.Parameters[i].Name;
                bool found = false;
                for (int j = 0; j < temp.Count; j++)
                {
                    if (temp.Item(j).Attributes["name"].Value == paramName)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // The parameter is removed from the SmartObject side before it is taken out of
                    // the method.
                    this.DeleteParamFromSO(paramName, method);
                    method.Parameters.Remove(method.Parameters[i]);
                    // The index is stepped back because Remove shifts the later parameters down by
                    // one position.
                    i--;
                }
            }

            XPathNodeIterator paramAdded = paramsXml.Select("Param[@status = 'added']");

            foreach (XPathNavigator node in paramAdded)
            {
                SmartMethodParameterDefinition param = new SmartMethodParameterDefinition();
                param.Name = node.GetAttribute("name", string.Empty);
                string required = node.GetAttribute("required", string.Empty);
                if (!string.IsNullOrEmpty(required))
                {
                    // The required value is parsed case-insensitively, so "mandatory" and
                    // "Mandatory" give the same value. A value that matches no member makes
                    // Enum.Parse throw.
                    SourceCode.SmartObjects.Authoring.RequiredType req = (SourceCode.SmartObjects.Authoring.RequiredType)Enum.Parse(typeof(SourceCode.SmartObjects.Authoring.RequiredType), required, true);
                    param.UserRequired = req;
                }

                param.Metadata.DisplayName = node.SelectSingleNode("Dispname").Value;
                param.Metadata.Description = node.SelectSingleNode("Desc").Value;
                PropertyDefinitionType tempType = new PropertyDefinitionType();
                // The type text is trimmed and lowercased and its slashes are dropped before a
                // case-insensitive parse, so "Date/Time" becomes "datetime".
                tempType = (PropertyDefinitionType)Enum.Parse(tempType.GetType(), node.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", string.Empty), true);
                param.Type = tempType;
                method.Parameters.Add(param);
            }

            XPathNodeIterator paramEdited = paramsXml.Select("Param[@status = 'edited']");

            foreach (XPathNavigator node in paramEdited)
            {
                // Edited parameters are found by name and only their display name, description and
                // type are updated; UserRequired is left as it was.
                SmartMethodParameterDefinition param = method.Parameters[node.GetAttribute("name", string.Empty)];
                param.Metadata.DisplayName = node.SelectSingleNode("Dispname").Value;
                param.Metadata.Description = node.SelectSingleNode("Desc").Value;
                PropertyDefinitionType tempType = new PropertyDefinitionType();
                tempType = (PropertyDefinitionType)Enum.Parse(tempType.GetType(), node.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", string.Empty), true);
                param.Type = tempType;
            }
        }        

        /// <summary>
        /// These overloads fill in the defaults. With neither a preserved method nor preserveJoin,
        /// the joins are rebuilt from the XML. Passing a preserved method sets preserveJoin to
        /// true.
        /// </summary>
        private void SetMethodDetails(SmartMethodDefinition method, XPathNavigator soMethod, XmlNode soMethodXml)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, null, false);
        }

        private void SetMethodDetails(SmartMethodDefinition method, XPathNavigator soMethod, XmlNode soMethodXml, SmartMethodDefinition preservedMethod)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, preservedMethod, true);
        }

        private void SetMethodDetails(SmartMethodDefinition method, XPathNavigator soMethod, XmlNode soMethodXml, bool preserveJoin)
        {
            this.SetMethodDetails(method, soMethod, soMethodXml, null, preserveJoin);
        }

        private void SetMethodDetails(SmartMethodDefinition method, XPathNavigator soMethod, XmlNode soMethodXml, SmartMethodDefinition preservedMethod, bool preserveJoin)
        {
            SmartMethodDefinition clone = null;
            // The clone is taken before any change so that it still holds the join details that
            // the mapping removal and remapping below would otherwise lose.
            if (preservedMethod == null && preserveJoin)
            {
                clone = method.Clone<SmartMethodDefinition>();
            }

            method.Metadata.DisplayName = soMethod.SelectSingleNode("Dispname").Value;
            method.Metadata.Description = soMethod.SelectSingleNode("Desc").Value;
            MethodDefinitionType tempMeth = new MethodDefinitionType();
            // Method type and transaction are parsed case-insensitively after trimming. Text that
            // matches no member makes Enum.Parse throw before any parameter work is done.
            tempMeth = (MethodDefinitionType)Enum.Parse(tempMeth.GetType(), soMethod.SelectSingleNode("Type").Value.Trim(), true);
            method.Type = tempMeth;
            TransactionType tempTran = new TransactionType();
            tempTran = (TransactionType)Enum.Parse(tempTran.GetType(), soMethod.SelectSingleNode("Transaction").Value.Trim(), true);
            method.Transaction = tempTran;
            this.DoParameters(method, soMethod.SelectSingleNode("Params"), soMethodXml.SelectSingleNode("Params"));                            

            // The loop counts down so that the indices still to be visited stay valid if a removal
            // shrinks ExecutionBlocks.
            for (int i = method.ExecutionBlocks.Count - 1; i >= 0; i--)
            {                
                method.RemoveMapping(method.ExecutionBlocks[i].ServiceInstance.ServiceObjects[0].Methods[0]);
            }

            // Remapping has to happen before the join step, because DoServiceJoins looks up
            // execution blocks by name.
            this.MapServiceMethod(method, soMethod);
            if (preservedMethod == null && !preserveJoin)
            {
                this.DoServiceJoins(method, soMethod);
            }
            else if (preservedMethod == null & preserveJoin)
            {
                // When preserveJoin is set and no preserved method was given, the snapshot taken
                // at the start is restored.
                this.PreserveJoinDetails(method, clone);
            }
            else
            {
                // A supplied preserved method always takes precedence, whatever preserveJoin is.
                this.PreserveJoinDetails(method, preservedMethod);
            }
        }

        private void SetPropertiesDetails(SmartPropertyDefinition soProp, XPathNavigator prop)
        {
            soProp.Metadata.DisplayName = prop.SelectSingleNode("Dispname").Value;
            soProp.Metadata.Description = prop.SelectSingleNode("Desc").Value;
            PropertyDefinitionType tempPropType = new PropertyDefinitionType();
            tempPropType = (PropertyDefinitionType)Enum.Parse(tempPropType.GetType(), prop.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", string.Empty), true);
            soProp.Type = tempPropType;

            // Key and Required count as true only when their text equals "true", ignoring case.
            // This matches the "True" and "False" that LoadAssocSo writes. Any other text,
            // including empty, gives false.
            if (string.Compare(prop.SelectSingleNode("Key").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
            {
                soProp.IsUnique = true;
            }
            else
            {
                soProp.IsUnique = false;
            }

            if (string.Compare(prop.SelectSingleNode("Required").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
            {
                soProp.UserRequired = true;
            }
            else
            {
                soProp.UserRequired = false;
            }
        }

        /// <summary>
        /// Renames by republishing the full definition with a new display name.
        /// </summary>
        internal void RenameSmartObject(Guid guid, string displayName)
        {
            ValidateName(displayName, () => this.GetErrorMessage());
            CategoryHelper ch = new CategoryHelper(this._managementServer.Connection);
            // The current category is read before publishing so that the republished definition is
            // deployed back to the same category path.
            CategoryHelper.Category category = ch.GetObjectCategory(guid);

            SmartObjectDefinition soDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, guid));
            soDef.DisplayName = displayName;
            SetDeploymentCategory(soDef, category.Path);
            var publishPackage = new SmartObjectDefinitionsPublish();
            publishPackage.SmartObjects.Add(soDef);
            _managementServer.PublishSmartObjects(publishPackage.ToPublishXml());
        }

        /// <summary>
        /// Builds a small XML summary of a SmartObject (name, metadata and a Props list) as a
        /// string.
        /// </summary>
        internal string LoadAssocSo(Guid smartObjectGuid)
        {
            var sb = new StringBuilder();
            // The writer is disposed by the using block before sb is read, so any buffered output
            // is flushed into the string.
            using (var w = XmlHelper.CreateXmlWriter(sb))
            {
                var soInfo = _managementServer.GetSmartObjectInfo(smartObjectGuid);
                w.WriteStartElement("SmartObject");
                // An unknown GUID yields just an empty SmartObject element rather than an error.
                if (soInfo != null)
                {
                    w.WriteAttributeString("guid", smartObjectGuid.ToString());
                    w.WriteAttributeString("name", soInfo.Name);
                    // extend is "TRUE" when the SmartObject has any service elements and "FALSE"
                    // otherwise.
                    w.WriteAttributeString("extend", (soInfo.Metadata.ServiceElements.Count > 0).ToString().ToUpperInvariant());
                    w.WriteElementString("Dispname", soInfo.Metadata.DisplayName);
                    w.WriteElementString("Desc", soInfo.Metadata.Description);
                    w.WriteStartElement("Props");
                    for (int k = 0; k < soInfo.Properties.Count; k++)
                    {
                        w.WriteStartElement("Prop");
                        w.WriteAttributeString("name", soInfo.Properties[k].Name);
                        w.WriteElementString("Dispname", soInfo.Properties[k].Metadata.DisplayName);
                        w.WriteElementString("Type", soInfo.Properties[k].Type.ToString());
                        w.WriteElementString("Key", soInfo.Properties[k].IsUnique.ToString());
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds every association in the iterator. Each one receives the same optional default
        /// service instance GUID.
        /// </summary>
        private void CreateAssociations(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XPathNodeIterator Associations, string defaultServiceInstanceGuid = null)
        {
            foreach (XPathNavigator association in Associations)
            {
                this.AddAssociation(publishPackage, soDef, association, defaultServiceInstanceGuid);
            }
        }

        /// <summary>
        /// Applies association changes in the order deleted, edited, added.
        /// </summary>
        private void UpdateAssociations(SmartObjectDefinitionsPublish publishPackage, SmartObjectDefinition soDef, XmlDocument xdoc, string serviceInstanceGuid = null)
        {
            XPathNavigator soDefXml = xdoc.CreateNavigator();
            XmlNodeList assocsDeleted = xdoc.SelectNodes("SmartObject/Assocs/Assoc[@status = 'deleted']");

            for (int i = 0; i < assocsDeleted.Count; i++)
            {
                string cmpAssoc = string.Empty;
                for (int j = 0; j < soDef.Associations.Count; j++)
                {
                    string assocName = soDef.Associations[j].Name;
                    if (assocsDeleted.Item(i).Attributes["name"].Value == assocName)
                    {
                        cmpAssoc = soDef.Associations[j].CompositeAssociation;
                        // For a composite association, each association in soDef that shares the
                        // composite name points to another SmartObject. That object's matching
                        // association is removed there too, and the object is published at once in
                        // its own package, separately from publishPackage.
                        if (cmpAssoc != string.Empty)
                        {
                            for (int attr = 0; attr < soDef.Associations.Count; attr++)
                            {
                                if (cmpAssoc == soDef.Associations[attr].CompositeAssociation)
                                {
                                    var cmpSoDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(soDef.Associations[attr].SmartObjectName));

                                    for (int j2 = 0; j2 < cmpSoDef.Associations.Count; j2++)
                                    {
                                        if (cmpSoDef.Associations[j2].Name == cmpAssoc)
                                        {
                                            cmpSoDef.RemoveAssociation(cmpSoDef.Associations[j2], false, false);
                                        }
                                    }

                                    var category = new CategoryHelper(_managementServer.Connection).GetObjectCategory(cmpSoDef.Guid);
                                    // Each partner definition is given its existing category path
                                    // so that it is not moved on republish.
                                    SetDeploymentCategory(cmpSoDef, category.Path);

                                    var publishPackage2 = new SmartObjectDefinitionsPublish();
                                    publishPackage2.SmartObjects.Add(cmpSoDef);
                                    _managementServer.PublishSmartObjects(publishPackage2.ToPublishXml());
                                }
                            }
                        }

                        // The loop breaks after the removal because Associations has changed and
                        // each name is matched only once. A deleted name with no match leaves
                        // soDef unchanged.
                        soDef.RemoveAssociation(soDef.Associations[j], false, false);
                        break;
                    }
                }
            }

            XPathNodeIterator assocsEdited = soDefXml.Select("SmartObject/Assocs/Assoc[@status = 'edited']");

            foreach (XPathNavigator association in assocsEdited)
            {
                this.EditAssociation(publishPackage, soDef, association);
            }

            XPathNodeIterator assocsAdded = soDefXml.Select("SmartObject/Assocs/Assoc[@status = 'added']");

            foreach (XPathNavigator association in assocsAdded)
            {
                this.AddAssociation(publishPackage, soDef, association, serviceInstanceGuid);
            }
        }
    }
}
