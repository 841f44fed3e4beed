/*
 * Reads and writes SmartObject definitions through the management server connection given at
 * construction. LoadSO fetches a stored definition as XML and tags it with its current category
 * id. It fills in display names taken from each associated SmartObject, then renders the result
 * with an XSLT file and a type resolver extension. UpdateCompositeSO applies the posted
 * SmartObject XML onto the stored definition: name, description, properties, methods and property
 * order. It then publishes the definition together with its association updates and returns its
 * guid and category id. Both methods work through the single server connection held in
 * _managementServer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Designer;
using SourceCode.Forms.Utilities;
using SourceCode.Services;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using MasterResources = SourceCode.Forms.Properties.Resources;


namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Provides access to the Smart Object Designer. The Smart Object
    /// Designer provides methods to create a Smart Object, copy an
    /// existing Smart Object, delete a Smart Object and modify a Smart
    /// Object. It also provides methods to publish a Smart Object and
    /// to modify security settings on an existing Smart Object.
    /// </summary>
    public partial class SmartObjectDesigner : IDisposable
    {
        #region Private Fields

        private const string PROPERTY_TIME_PRECISION = "TimePrecision";
        private const string PROPERTY_DECIMAL_PLACES = "DecimalPlaces";
        private const string PROPERTY_MAX_SIZE = "MaxSize";
        private const string PROPERTY_CONSTANT_SIZE = "ConstantSize";
        private const string PROPERTY_ENCRYPTED = "Encrypted";
        private const string PROPERTY_INDEXED = "Indexed";

        private SmartObjectManagementServer _managementServer;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a smart object designer class with a given management server
        /// connection.
        /// </summary>
        /// <param name="managementServer">The management server connection.</param>
        public SmartObjectDesigner(SmartObjectManagementServer managementServer)
        {
            // Rejects a null server up front, since every method here calls through
            // _managementServer.
            ThrowHelper.CheckNull(nameof(managementServer), managementServer);
            _managementServer = managementServer;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the connection's category helper for the SmartObject's current category. LoadSO
        /// stores the result as oldCategory, and UpdateCompositeSO returns it after publishing.
        /// </summary>
        internal int
        GetSOCategoryID(Guid SOID) => _managementServer.Connection
            .GetCategoryHelper()
            .GetObjectCategoryId(SOID);

        /// <summary>
        /// Loads the specified Smart Object.
        /// </summary>
        /// <param name="guid">The unique identifier of the Smart Object. </param>
        /// <param name="xsltPath">The path to the XSLT file.</param>
        /// <returns>Returns the Smart Object as XML.</returns>
        internal string LoadSO(Guid guid, string xsltPath)
        {
            // Fetches the stored definition by guid and wraps it as a SmartObjectDefinition, so
            // its XML can be loaded and edited as a document.
            SmartObjectDefinition soDefinition = SmartObjectDefinition.Create(
                _managementServer.GetSmartObjectDefinition(false, guid)
            );

            XmlDocument soDocument = XmlHelper.CreateXmlDocument(soDefinition.ToXml());

            // Records the category held at load time on the root element as oldCategory, so it
            // travels with the XML into the transform.
            XmlAttribute attribute = soDocument.CreateAttribute("oldCategory");
            attribute.Value = GetSOCategoryID(guid).ToString();
            soDocument.DocumentElement.Attributes.Append(attribute);

            // The resolver is registered under the urn:propType namespace, so the XSLT file can
            // call it through that prefix.
            XsltArgumentList xslArgs = new XsltArgumentList();
            SmartObjectFriendlyTypeResolver resolver = new SmartObjectFriendlyTypeResolver();
            xslArgs.AddExtensionObject("urn:propType", resolver);

            XPathNavigator rootNav = soDocument.CreateNavigator();
            XPathNodeIterator associationIterator = rootNav.Select("//association");

            XPathNavigator soPropRoot = rootNav.SelectSingleNode("smartobjectroot/properties");

            // One document is reused for every associated SmartObject and reloaded on each pass,
            // so values from it must be read before the next load.
            XmlDocument associationDoc = new XmlDocument();
            foreach (XPathNavigator associationNav in associationIterator)
            {
                // Loads the SmartObject on the other side of the association, named by the
                // association's guid attribute.
                soDefinition = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, new Guid(associationNav.GetAttribute("guid", ""))));
                XmlHelper.LoadXmlDocument(associationDoc, soDefinition.ToXml());
                XPathNavigator associatedRootNav = associationDoc.CreateNavigator();

                foreach (XPathNavigator associatedPropertyNav in associationNav.Select("properties/property"))
                {
                    // Only association properties whose mapto names a property of this SmartObject
                    // are handled; the rest are left as loaded.
                    if (soPropRoot.SelectSingleNode("property[@name=" + XmlHelper.XPathParameterEncode(associatedPropertyNav.GetAttribute("mapto", "")) + "]") != null)
                    {
                        // The associated SmartObject must define the named property with a display
                        // name. Otherwise loading fails with an ArgumentException that names the
                        // property, that SmartObject and the association.
                        if (associatedRootNav.SelectSingleNode("//property[@name=" + XmlHelper.XPathParameterEncode(associatedPropertyNav.GetAttribute("name", "")) + "]/metadata/display/displayname") == null)
                        {
                            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, MasterResources.ErrorAssociationPropertyMissing, associatedPropertyNav.GetAttribute("name", ""), associationNav.GetAttribute("soname", ""), associationNav.GetAttribute("name", "")));
                        }

                        string displayName = associatedRootNav.SelectSingleNode("//property[@name=" + XmlHelper.XPathParameterEncode(associatedPropertyNav.GetAttribute("name", "")) + "]/metadata/display/displayname").Value;
                        string mappedDisplayName = soPropRoot.SelectSingleNode("property[@name=" + XmlHelper.XPathParameterEncode(associatedPropertyNav.GetAttribute("mapto", "")) + "]/metadata/display/displayname").Value;

                        // Writes the associated property's display name into this association
                        // property's displayname in soDocument. The association is matched by guid
                        // and the property by name, with each value encoded before it goes into a
                        // predicate.
                        soDocument.SelectSingleNode("//associations/association[@guid=" + XmlHelper.XPathParameterEncode(associationNav.GetAttribute("guid", "")) + "]/properties/property[@name=" + XmlHelper.XPathParameterEncode(associatedPropertyNav.GetAttribute("name", "")) + "]//displayname").InnerText = displayName.ToString();
                    }
                }

                // Many-to-many associations also carry a composite SmartObject, given by
                // compositeguid. Its display name is added to the association as
                // compositeobjectdisplayname, and the navigator writes straight into soDocument.
                if (associationNav.GetAttribute("associationtype", "").Equals("manytomany"))
                {
                    soDefinition = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, new Guid(associationNav.GetAttribute("compositeguid", ""))));
                    XmlHelper.LoadXmlDocument(associationDoc, soDefinition.ToXml());
                    string disName = associationDoc.SelectSingleNode("smartobjectroot/metadata/display/displayname").InnerText;
                    associationNav.CreateAttribute("", "compositeobjectdisplayname", "", disName);
                }
            }

            // Renders the enriched document with the XSLT at xsltPath, using the extension
            // arguments set up above.
            return WriteXslToString(soDocument, xsltPath, xslArgs);
        }

        /// <summary>
        /// Saves the modified Smart Object.
        /// </summary>
        /// <param name="guid">The unique identifier of the Smart Object.</param>
        /// <param name="soXml">An XML representation of the Smart Object.</param>
        /// <returns>Returns the smart object('s guid, category id).</returns>
        internal string UpdateCompositeSO(Guid guid, string soXml)
        {
            SmartObjectDefinition soDefinition = SmartObjectDefinition.Create(
                _managementServer.GetSmartObjectDefinition(false, guid)
            );

            soDefinition.Mode = SmartObjectDefinitionMode.EditOrCreate;

            XmlDocument soDocument = XmlHelper.CreateXmlDocument(soXml);
            XPathNavigator rootNav = soDocument.CreateNavigator();

            string soName = soDocument.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;
            // The name is validated only when it differs from the stored display name, so an
            // unchanged name is never re-checked.
            if (soDefinition.Metadata.DisplayName != soName)
            {
                ValidateName(
                      soName,
                      GetErrorMessage
                );
            }

            var desc = soDocument.SelectSingleNode("SmartObject/Desc");
            // An empty Desc element gives an empty description rather than null.
            string soDesc = desc.FirstChild != null ? desc.FirstChild.Value : "";

            soDefinition.Metadata.DisplayName = soName;
            soDefinition.Metadata.Description = soDesc;

            UpdateCompositeProperties(soDocument, rootNav, soDefinition);

            // Snapshot of the methods as stored, taken before any are removed, so
            // UpdateCompositeMethods still receives the originals.
            List<SmartMethodDefinition> oldMethods = new List<SmartMethodDefinition>();
            foreach (SmartMethodDefinition method in soDefinition.Methods)
                oldMethods.Add(method);

            // For each posted method with status added, the first stored method with the same name
            // is removed; the break stops after that one match.
            XmlNodeList methodsNodeList = soDocument.SelectNodes("SmartObject/Methods/Method[@status = 'added']");

            for (int i = 0; i < methodsNodeList.Count; i++)
            {
                for (int j = 0; j < soDefinition.Methods.Count; j++)
                {
                    if (methodsNodeList.Item(i).Attributes["name"].Value == soDefinition.Methods[j].Name)
                    {
                        soDefinition.Methods.Remove(soDefinition.Methods[j]);
                        break;
                    }
                }
            }

            XmlNodeList nodeList = soDocument.SelectNodes("SmartObject/Methods/Method");

            // Stored methods with no posted Method of the same name, whatever its status, are
            // dropped. They are collected first and removed afterwards, because removing from
            // Methods inside the foreach would break its enumeration.
            List<SmartMethodDefinition> deleteMethodsList = new List<SmartMethodDefinition>();
            foreach (SmartMethodDefinition method in soDefinition.Methods)
            {
                string methodName = method.Name;
                bool contains = false;

                for (int i = 0; i < nodeList.Count; i++)
                {
                    if (nodeList.Item(i).Attributes["name"].Value == methodName)
                    {
                        contains = true;
                        break;
                    }
                }

                if (!contains)
                {
                    deleteMethodsList.Add(method);
                }
            }

            foreach (SmartMethodDefinition method in deleteMethodsList)
            {
                soDefinition.Methods.Remove(method);
            }

            bool isCreatedDefaultService = false;

            // Added props are split in two. Those with Smartbox true go into Smartprops for
            // AddSmartObjectProperties, and the rest are added to Properties directly.
            XPathNodeIterator createdPropertiesNodeIterator = rootNav.Select("SmartObject/Props/Prop[@status = 'added']");
            // The array is sized by a separate count of added props with Smartbox 'true' in any
            // letter case, the same ones the case-insensitive check below fills in.
            SmartPropertyDefinition[] Smartprops = new SmartPropertyDefinition[rootNav.Select("SmartObject/Props/Prop[@status = 'added' and translate(Smartbox, 'TRUE', 'true') = 'true']").Count];
            int i1 = 0;
            foreach (XPathNavigator propNav in createdPropertiesNodeIterator)
            {
                SmartPropertyDefinition propertyDefinition = new SmartPropertyDefinition();
                propertyDefinition.Name = propNav.GetAttribute("name", "");
                SetPropertiesDetails(propertyDefinition, propNav);
                // The comparison ignores case, matching the translate() count that sized
                // Smartprops, so i1 never runs past the array.
                if (string.Compare(propNav.SelectSingleNode("Smartbox").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
                {
                    Smartprops[i1] = propertyDefinition;
                    i1++;
                }
                else
                {
                    soDefinition.Properties.Add(propertyDefinition);
                }
            }

            if (Smartprops.Length > 0)
            {
                // A SmartObject that is not extendible first gets a service instance from the
                // DefaultServiceInstanceGuid app setting and is created on it under its display
                // name. The flag records this for the method clean-up below. If the setting is
                // missing, the Guid constructor throws.
                if (!soDefinition.IsExtendible)
                {
                    ServiceInstance defaultServiceInstance =
                                 ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), ""));

                    soDefinition.Create(defaultServiceInstance, soDefinition.Metadata.DisplayName);
                    isCreatedDefaultService = true;
                }

                soDefinition.AddSmartObjectProperties(Smartprops);
            }

            if (isCreatedDefaultService)
            {
                // Posted service calls on defaultSbObject, whose SvcMethod names are matched
                // against the methods created for the base service object.
                XmlNodeList serviceNodeList = soDocument.SelectNodes("/SmartObject/Methods/Method/Svcs/Svc[SvcObj = 'defaultSbObject']");

                // Runs backwards because RemoveAt shifts later items down; a forward loop would
                // skip the method after each one removed.
                for (int i = soDefinition.Methods.Count - 1; i >= 0; i--)
                {
                    // Only methods whose first execution block runs on the base service instance
                    // and base service object are considered.
                    if (soDefinition.Methods[i].ExecutionBlocks[0].ServiceInstance.Guid == soDefinition.GetBaseServiceInstanceGuid() && soDefinition.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Name == soDefinition.GetBaseServiceObjectName())
                    {
                        // For example, if the first service method is Load and a posted Svc has
                        // SvcMethod Load, the method takes the Dispname of that posted Method, two
                        // levels up from Svc. With no match, the method is removed.
                        string createdMethodName = soDefinition.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0].Name;
                        int nodeIndex = -1;

                        for (int j = 0; j < serviceNodeList.Count; j++)
                        {
                            string nodeMethodName = serviceNodeList[j].SelectSingleNode("SvcMethod").InnerXml.Trim();
                            if (nodeMethodName == createdMethodName)
                            {
                                nodeIndex = j;
                                break;
                            }
                        }

                        if (nodeIndex > -1)
                        {
                            string createdMethodDisplayName = serviceNodeList[nodeIndex].SelectSingleNode("../../Dispname").FirstChild.Value;
                            soDefinition.Methods[i].Metadata.DisplayName = createdMethodDisplayName;
                        }
                        else
                        {
                            soDefinition.Methods.RemoveAt(i);
                        }
                    }
                }
            }

            // Receives the snapshot taken before removal along with the edited definition.
            UpdateCompositeMethods(soDocument, rootNav, soDefinition, oldMethods);

            XPathNodeIterator nodeIterator = rootNav.Select("SmartObject/Props/Prop[not(@status = 'deleted')]");
            // Deleted Props are skipped, so i2 counts positions in the final property list.
            int i2 = 0;
            foreach (XPathNavigator propNav in nodeIterator)
            {
                // Only moved or added props are repositioned, by adjacent swaps, until they sit at
                // i2. Example: a prop at index 4 with i2 = 1 swaps with indexes 3, 2 and 1 and
                // ends at 1, pushing the three props it passed down by one.
                if (propNav.GetAttribute("orderChanged", "") == "true" || propNav.GetAttribute("status", "") == "added")
                {
                    string sName = propNav.GetAttribute("name", "");
                    SmartPropertyDefinition prop = soDefinition.Properties[sName];
                    int index = soDefinition.Properties.IndexOf(prop);

                    if (index > i2)
                    {
                        while (index > i2)
                        {
                            index--;
                            soDefinition.Properties.Swap(prop, soDefinition.Properties[index]);
                        }
                    }
                    else if (index < i2)
                    {
                        while (index < i2)
                        {
                            index++;
                            soDefinition.Properties.Swap(prop, soDefinition.Properties[index]);
                        }
                    }
                }
                // i2 counts every posted Prop that is not deleted, moved or not, so it stays equal
                // to that Prop's position in the posted list.
                i2++;
            }

            // The deployment category is set from the posted root element before the definition is
            // placed in the publish batch.
            SetDeploymentCategory(soDefinition, soDocument.DocumentElement.CreateNavigator());
            var smoPublish = new SmartObjectDefinitionsPublish();
            smoPublish.SmartObjects.Add(soDefinition);
            // UpdateAssociations works on the batch. The batch then goes to
            // UpdateAssociationsCategory with this definition's guid and deployment category, and
            // the whole batch is published in one call.
            UpdateAssociations(smoPublish, soDefinition, soDocument, null);
            if (smoPublish.SmartObjects.Count >= 1)
                UpdateAssociationsCategory(smoPublish.SmartObjects, soDefinition.Guid, soDefinition.DeploymentCategory);
            _managementServer.PublishSmartObjects(smoPublish.ToPublishXml());

            // The category is read back after publishing, and the result joins guid and id with @,
            // as in "<guid>@12".
            int soCategoryID = GetSOCategoryID(soDefinition.Guid);

            return string.Format("{0}@{1}", soDefinition.Guid, soCategoryID);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposal flag for the IDisposable implementation; it starts false.
        /// </summary>
        private bool disposedValue = false;

        #endregion
    }
}
