/*
 * Loads SmartObject definitions from a management server into designer XML and writes edited
 * designer XML back as a published working copy. LoadSO fetches a definition, tags its root with
 * the current category id, and refreshes the display names of mapped association properties from
 * the associated objects. For many-to-many associations it also adds the composite object's
 * display name, then runs an XSLT over the result. UpdateCompositeSO does the reverse, in a fixed
 * order: metadata, properties, methods, smartbox properties, method details, property order,
 * category and associations, then publish. Each call goes through the management server given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using SourceCode.Forms.Properties;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        private const string PROPERTY_TIME_PRECISION = "TimePrecision";
        private const string PROPERTY_DECIMAL_PLACES = "DecimalPlaces";
        private const string PROPERTY_MAX_SIZE = "MaxSize";
        private const string PROPERTY_CONSTANT_SIZE = "ConstantSize";
        private const string PROPERTY_ENCRYPTED = "Encrypted";
        private const string PROPERTY_INDEXED = "Indexed";
        private const string PROPERTY_LANGUAGE_FILTER = "LanguageFilter";
        /// <summary>
        /// Server used for every definition lookup, category lookup and publish in this class; the
        /// constructor passes it to ThrowHelper.CheckNull before storing it.
        /// </summary>
        private SmartObjectManagementServer _managementServer;
        private bool disposedValue;

        public SmartObjectDesigner(SmartObjectManagementServer managementServer)
        {
            ThrowHelper.CheckNull(nameof(managementServer), managementServer);
            _managementServer = managementServer;
        }

        /// <summary>
        /// Asks the connection's category helper for the category id of the object with this guid.
        /// LoadSO uses it to stamp the loaded XML, and UpdateCompositeSO uses it to build its
        /// return value after publishing.
        /// </summary>
        internal int GetSOCategoryID(Guid SOID)
        {
            return ConnectionClass.GetCategoryHelper(_managementServer.Connection).GetObjectCategoryId(SOID);
        }

        internal string LoadSO(Guid guid, string xsltPath)
        {
            SmartObjectDefinition definition = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, guid));
            XmlDocument xDoc = XmlHelper.CreateXmlDocument(definition.ToXml());
            // Records the category the object is in when loaded as an oldCategory attribute on the
            // root element, so the transformed output carries it.
            XmlAttribute oldCategory = xDoc.CreateAttribute("oldCategory");
            oldCategory.Value = GetSOCategoryID(guid).ToString();
            xDoc.DocumentElement.Attributes.Append(oldCategory);

            XsltArgumentList arguments = new();
            SmartObjectFriendlyTypeResolver resolver = new();
            // The resolver is registered under the urn:propType namespace, so the stylesheet can
            // call its methods as extension functions.
            arguments.AddExtensionObject("urn:propType", resolver);

            XPathNavigator navigator = xDoc.CreateNavigator();
            XPathNodeIterator associations = navigator.Select("//association");
            // Property list of the loaded object, used below to check whether an association
            // property's mapto names one of this object's properties.
            XPathNavigator properties = navigator.SelectSingleNode("smartobjectroot/properties");
            // One scratch document is reloaded for each associated or composite definition instead
            // of creating a new document each time.
            XmlDocument tempDoc = new();

            foreach (XPathNavigator assoc in associations)
            {
                definition = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, new Guid(assoc.GetAttribute("guid", ""))));
                XmlHelper.LoadXmlDocument(tempDoc, definition.ToXml());
                XPathNavigator current = tempDoc.CreateNavigator();

                foreach (XPathNavigator property in assoc.Select("properties/property"))
                {
                    // Only association properties whose mapto matches a property of this object
                    // are updated; all others keep the display name already in the XML.
                    if (properties.SelectSingleNode("property[@name=" + XmlHelper.XPathParameterEncode(property.GetAttribute("mapto", "")) + "]") != null)
                    {
                        // If the associated object has no property with this name, or that
                        // property has no display name, loading stops with an error that names the
                        // property, the associated object and the association.
                        if (current.SelectSingleNode("//property[@name=" + XmlHelper.XPathParameterEncode(property.GetAttribute("name", "")) + "]/metadata/display/displayname") == null)
                        {
                            throw new ArgumentException(string.Format(Resources.ErrorAssociationPropertyMissing, property.GetAttribute("name", ""), assoc.GetAttribute("soname", ""), assoc.GetAttribute("name", "")));
                        }
                        string newDisplayName = current.SelectSingleNode("//property[@name=" + XmlHelper.XPathParameterEncode(property.GetAttribute("name", "")) + "]/metadata/display/displayname").Value;
                        string oldDisplayName = properties.SelectSingleNode("property[@name=" + XmlHelper.XPathParameterEncode(property.GetAttribute("mapto", "")) + "]/metadata/display/displayname").Value;
                        // Overwrites the display name stored for this association property with
                        // the associated object's current one. The node is found by association
                        // guid plus property name.
                        xDoc.SelectSingleNode("//associations/association[@guid=" + XmlHelper.XPathParameterEncode(assoc.GetAttribute("guid", "")) + "]/properties/property[@name=" + XmlHelper.XPathParameterEncode(property.GetAttribute("name", "")) + "]//displayname").InnerText = newDisplayName.ToString();
                    }
                }
                // The exact, case-sensitive value manytomany selects this case. The object named
                // by compositeguid is loaded, and its display name is added to the association
                // element as compositeobjectdisplayname.
                if (assoc.GetAttribute("associationtype", "").Equals("manytomany"))
                {
                    definition = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, new Guid(assoc.GetAttribute("compositeguid", ""))));
                    XmlHelper.LoadXmlDocument(tempDoc, definition.ToXml());
                    string compositedisplayname = tempDoc.SelectSingleNode("smartobjectroot/metadata/display/displayname").InnerText;
                    assoc.CreateAttribute("", "compositeobjectdisplayname", "", compositedisplayname);
                }
            }

            // The edited document and the extension-object arguments go to the stylesheet at
            // xsltPath, and the transformed text is returned.
            return WriteXslToString(xDoc, xsltPath, arguments);
        }

        /// <summary>
        /// Applies posted designer XML (SmartObject/Dispname, Desc, Props and Methods) to the
        /// stored definition and publishes it. It returns the guid and the new category id joined
        /// by "@", so a category id of 7 gives "guid@7".
        /// </summary>
        internal string UpdateCompositeSO(Guid guid, string soXml)
        {
            SmartObjectDefinition definition = GetSmartobjectDefinition(guid);
            definition.Mode = SmartObjectDefinitionMode.WorkingCopy;
            XmlDocument xDoc = XmlHelper.CreateXmlDocument(soXml);
            XPathNavigator navigator = xDoc.CreateNavigator();

            // Name validation runs only when the posted display name differs from the stored one.
            // An unchanged name is applied without being checked again.
            string displayName = xDoc.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;
            if (definition.Metadata.DisplayName != displayName)
            {
                ValidateName(displayName, GetErrorMessage);
            }

            XmlNode description = xDoc.SelectSingleNode("SmartObject/Desc");
            // An empty Desc element has no child node, so the description becomes an empty string.
            string desc = description.FirstChild != null ? description.FirstChild.Value : "";

            definition.Metadata.DisplayName = displayName;
            definition.Metadata.Description = desc;

            UpdateCompositeProperties(xDoc, navigator, definition);

            // Snapshot of the methods as loaded, taken before any removal. UpdateCompositeMethods
            // receives it later alongside the edited definition.
            List<SmartMethodDefinition> tempMethodGuids = new();
            foreach (SmartMethodDefinition method in definition.Methods)
            {
                tempMethodGuids.Add(method);
            }
            // Each posted method marked status='added' removes the first definition method with
            // the same name, if there is one.
            XmlNodeList removedMethods = xDoc.SelectNodes("SmartObject/Methods/Method[@status = 'added']");
            for (int m = 0; m < removedMethods.Count; m++)
            {
                for (int i = 0; i < definition.Methods.Count; i++)
                {
                    if (removedMethods.Item(m).Attributes["name"].Value == definition.Methods[i].Name)
                    {
                        _ = definition.Methods.Remove(definition.Methods[i]);
                        break;
                    }
                }
            }

            // Any definition method whose name does not appear among the posted Method elements is
            // deleted. Matches are collected first and removed in a second loop, because removing
            // inside the foreach would change the collection being enumerated.
            XmlNodeList updatedMethods = xDoc.SelectNodes("SmartObject/Methods/Method");
            List<SmartMethodDefinition> methodsToDelete = new();
            foreach (SmartMethodDefinition method in definition.Methods)
            {
                string methodName = method.Name;
                bool error = false;
                for (int m = 0; m < updatedMethods.Count; m++)
                {
                    if (updatedMethods.Item(m).Attributes["name"].Value == methodName)
                    {
                        error = true;
                        break;
                    }
                }
                if (!error)
                {
                    methodsToDelete.Add(method);
                }
            }
            foreach (SmartMethodDefinition method in methodsToDelete)
            {
                _ = definition.Methods.Remove(method);
            }

            bool defaultSBFlag = false;
            XPathNodeIterator newProps = navigator.Select("SmartObject/Props/Prop[@status = 'added']");
            // The array is sized by counting added properties whose Smartbox text is true in any
            // letter case; translate lowercases T, R, U and E. The case-insensitive compare below
            // must select the same properties so that every slot gets filled.
            SmartPropertyDefinition[] sbProperties = new SmartPropertyDefinition[navigator.Select("SmartObject/Props/Prop[@status = 'added' and translate(Smartbox, 'TRUE', 'true') = 'true']").Count];
            int sbIndex = 0;

            foreach (XPathNavigator property in newProps)
            {
                SmartPropertyDefinition propertyDefinition = new();
                propertyDefinition.Name = property.GetAttribute("name", "");
                SetPropertiesDetails(propertyDefinition, property);

                if (string.Compare(property.SelectSingleNode("Smartbox").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
                {
                    sbProperties[sbIndex] = propertyDefinition;
                    sbIndex++;
                }
                else
                {
                    definition.Properties.Add(propertyDefinition);
                }
            }

            if (sbProperties.Length > 0)
            {
                // A definition that is not extendible is first created over the service instance
                // whose guid is read from the DefaultServiceInstanceGuid app setting.
                // defaultSBFlag records that this happened, so the methods it produced are
                // reconciled below.
                if (!definition.IsExtendible)
                {
                    ServiceInstance serviceInstance = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(System.Configuration.ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), ""));
                    definition.Create(serviceInstance, definition.Metadata.DisplayName);
                    defaultSBFlag = true;
                }
                definition.AddSmartObjectProperties(sbProperties);
            }

            if (defaultSBFlag)
            {
                XmlNodeList svcMethods = xDoc.SelectNodes("/SmartObject/Methods/Method/Svcs/Svc[SvcObj = 'defaultSbObject']");
                // The loop walks backwards because RemoveAt shifts later methods down. Only
                // methods whose first execution block targets the base service instance and base
                // service object are considered.
                for (int i = definition.Methods.Count - 1; i >= 0; i--)
                {
                    if (definition.Methods[i].ExecutionBlocks[0].ServiceInstance.Guid == definition.GetBaseServiceInstanceGuid()
                            && definition.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Name == definition.GetBaseServiceObjectName())
                    {
                        string defaultSBMethodName = definition.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0].Name;
                        int methodIndex = -1;

                        for (int m = 0; m < svcMethods.Count; m++)
                        {
                            // Matches the generated method's first service-object method name
                            // against the posted SvcMethod text, ignoring surrounding whitespace.
                            if (svcMethods[m].SelectSingleNode("SvcMethod").InnerXml.Trim() == defaultSBMethodName)
                            {
                                methodIndex = m;
                                break;
                            }
                        }

                        if (methodIndex > -1)
                        {
                            // From the Svc node, ../../ climbs through Svcs to its Method element,
                            // whose Dispname becomes the method's display name. Generated methods
                            // with no posted counterpart are removed instead.
                            string methodDisplayName = svcMethods[methodIndex].SelectSingleNode("../../Dispname").FirstChild.Value;
                            definition.Methods[i].Metadata.DisplayName = methodDisplayName;
                        }
                        else
                        {
                            definition.Methods.RemoveAt(i);
                        }
                    }
                }
            }

            UpdateCompositeMethods(xDoc, navigator, definition, tempMethodGuids);

            XPathNodeIterator props = navigator.Select("SmartObject/Props/Prop[not(@status = 'deleted')]");
            int propsCounter = 0;
            // propsCounter is the property's position in the posted list, deleted properties left
            // out. Each reordered or added property is moved there by adjacent swaps, for example
            // from index 4 to target 1 by swapping with 3, 2 and then 1. Unflagged properties stay
            // where they are, but they still advance the counter.
            foreach (XPathNavigator property in props)
            {
                if (property.GetAttribute("orderChanged", "") == "true" || property.GetAttribute("status", "") == "added")
                {
                    string prop = property.GetAttribute("name", "");
                    // Properties are looked up by name, so each flagged name must already exist in
                    // the definition, including those added above.
                    SmartPropertyDefinition metaDefinitionSwap = definition.Properties[prop];
                    int currIndex = definition.Properties.IndexOf(metaDefinitionSwap);
                    if (currIndex > propsCounter)
                    {
                        while (currIndex > propsCounter)
                        {
                            currIndex--;
                            definition.Properties.Swap(metaDefinitionSwap, definition.Properties[currIndex]);
                        }
                    }
                    else if (currIndex < propsCounter)
                    {
                        while (currIndex < propsCounter)
                        {
                            currIndex++;
                            definition.Properties.Swap(metaDefinitionSwap, definition.Properties[currIndex]);
                        }
                    }
                }
                propsCounter++;
            }

            // The deployment category is read from the posted document's root element before the
            // publish list is built.
            SetDeploymentCategory(definition, xDoc.DocumentElement.CreateNavigator());
            SmartObjectDefinitionsPublish definitions = new();

            definitions.SmartObjects.Add(definition);
            // The publish list starts with this definition. UpdateAssociations gets the list, the
            // definition and the posted XML, and the category step below runs over the list's
            // objects with this definition's guid and category.
            UpdateAssociations(definitions, definition, xDoc, null);

            if (definitions.SmartObjects.Count >= 1)
            {
                UpdateAssociationsCategory(definitions.SmartObjects, definition.Guid, definition.DeploymentCategory);
            }

            // The publish result is discarded. The category id is read back from the server
            // afterwards, so the returned value reflects the category after publishing.
            _ = _managementServer.PublishSmartObjects(definitions.ToPublishXml());
            int categoryID = GetSOCategoryID(definition.Guid);
            return string.Format("{0}@{1}", definition.Guid, categoryID);
        }

        /// <summary>
        /// Fetches the stored definition for the guid and wraps it as a SmartObjectDefinition. Each
        /// call makes a new request to the server.
        /// </summary>
        internal SmartObjectDefinition GetSmartobjectDefinition(Guid smartObjectGuid)
        {
            return SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, smartObjectGuid));
        }
    }
}
