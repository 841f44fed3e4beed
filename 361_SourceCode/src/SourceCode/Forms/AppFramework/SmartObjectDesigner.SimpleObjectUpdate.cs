/*
 * Applies an edited SmartObject, described as XML, to the stored definition and publishes the
 * result. UpdateSimpleSO loads the current definition and updates its name and description. It
 * then works through the Prop elements in stages: it removes properties, applies edits, adds new
 * properties, reorders the list and rewrites the service elements on the extending object. The
 * helper methods each read one child element of a Prop node and add or remove one service element.
 * CleanupSmartBoxServiceProperties runs first, so precision, decimal and size settings survive
 * only when the XML supplies them. After associations and the deployment category are set,
 * everything is published through the management server.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Forms.Management.Logging;
using SourceCode.Forms.Management;
using SmartObjectAuthoring = SourceCode.SmartObjects.Authoring;
using EOSM = SourceCode.Forms.Authoring.EnvironmentObjectSecurityMetaData;
using SourceCode.Forms.Utilities;
using SourceCode.Framework;

namespace SourceCode.Forms.AppFramework
{
    public partial class SmartObjectDesigner : IDisposable
    {
        #region Smart object

        internal string UpdateSimpleSO(Guid guid, string soXml, string serviceInstanceGuid = null)
        {
            var smartobjectDefinition = GetSmartobjectDefinition(guid);
            XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(soXml);
            XPathNavigator navigator = xmlDoc.CreateNavigator();

            XmlNode soDispName = xmlDoc.SelectSingleNode("SmartObject/Dispname");
            // Dispname must exist and have a child node, otherwise this dereference throws before
            // anything is changed.
            string soDispNameStr = soDispName.FirstChild.Value;
            // The name is validated only when it differs from the stored one, so saving with an
            // unchanged name skips the check.
            if (smartobjectDefinition.Metadata.DisplayName != soDispNameStr)
            {
                ValidateName(soDispNameStr, GetErrorMessage);
            }

            XmlNode soDesc = xmlDoc.SelectSingleNode("SmartObject/Desc");
            // Desc must exist, but an empty element gives an empty description.
            string soDescStr = soDesc.FirstChild != null ? soDesc.FirstChild.Value : "";

            smartobjectDefinition.Metadata.DisplayName = soDispNameStr;
            smartobjectDefinition.Metadata.Description = soDescStr;

            //delete element
            XmlNodeList deletedProList = xmlDoc.SelectNodes("SmartObject/Props/Prop[@status = 'deleted']");
            // Removes an existing property when its Prop is marked deleted, when no Prop with its
            // name exists at all, or when its Prop is marked added. In the last case the old
            // property is dropped here and rebuilt from the XML in the add stage below. The index
            // only advances when nothing was removed, because removal shifts later items down.
            // With A, B, C and B deleted, index 1 removes B and then checks C at index 1.
            int index = 0;
            while (index < smartobjectDefinition.Properties.Count)
            {
                string p_name = smartobjectDefinition.Properties[index].Name;
                bool hasFound = false;
                for (int i = 0; i < deletedProList.Count; i++)
                {
                    if (deletedProList.Item(i).Attributes["name"].Value == p_name)
                    {
                        hasFound = true;
                        break;
                    }
                }
                if (!hasFound)
                {
                    // The name is encoded into an XPath literal instead of being pasted into the
                    // query raw.
                    XmlNode pro = xmlDoc.SelectSingleNode("SmartObject/Props/Prop[@name = " + XmlHelper.XPathParameterEncode(p_name) + "]");
                    // No Prop with this name means the property was dropped from the XML and
                    // counts as deleted.
                    hasFound = pro == null;
                    if (!hasFound)
                    {
                        XmlNode add_pro = xmlDoc.SelectSingleNode("SmartObject/Props/Prop[@name = " + XmlHelper.XPathParameterEncode(p_name) + " and @status = 'added']");
                        hasFound = add_pro != null;
                    }
                }
                if (hasFound)
                {
                    // DeleteFromSO receives the definition while the property is still in both
                    // lists. Only then is the property removed from the definition and from the
                    // extending object by name.
                    DeleteFromSO(p_name, smartobjectDefinition);
                    smartobjectDefinition.Properties.Remove(smartobjectDefinition.Properties[index]);
                    smartobjectDefinition.ExtendingObject.Properties.Remove(smartobjectDefinition.ExtendingObject.Properties[p_name]);
                    continue;
                }
                ++index;
            }

            //modify     
            XPathNodeIterator editedSOList = navigator.Select("SmartObject/Props/Prop[@status = 'edited']");
            foreach (XPathNavigator node in editedSOList)
            {
                // An edited Prop must name a property still in the definition, since the lookup is
                // by name.
                SmartObjectAuthoring.SmartPropertyDefinition prop = smartobjectDefinition.Properties[node.GetAttribute("name", "")];
                prop.Metadata.DisplayName = node.SelectSingleNode("Dispname").Value;
                prop.Metadata.Description = node.SelectSingleNode("Desc").Value;
                var type = new SmartObjectAuthoring.PropertyDefinitionType();
                // The type text is trimmed, lowercased and stripped of slashes before a
                // case-insensitive parse. For example, " Date/Time " becomes "datetime" and
                // matches DateTime. The new instance only supplies the enum type.
                type = (SmartObjectAuthoring.PropertyDefinitionType)Enum.Parse(type.GetType(), node.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                prop.Type = type;

                // Key maps to IsUnique. Only a case-insensitive "true" sets it, and any other
                // content, including an empty element, clears it.
                if (string.Compare(node.SelectSingleNode("Key").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    prop.IsUnique = true;
                }
                else
                {
                    prop.IsUnique = false;
                }
                // Required maps to UserRequired by the same true-or-false rule.
                if (string.Compare(node.SelectSingleNode("Required").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    prop.UserRequired = true;
                }
                else
                {
                    prop.UserRequired = false;
                }
            }
            // SetExtendObjectName runs once, after all edits and before any extending-object
            // property is touched below, and only when at least one Prop was edited.
            if (editedSOList.Count > 0)
            {
                smartobjectDefinition.SetExtendObjectName();
            }
            foreach (XPathNavigator node in editedSOList)
            {
                SmartObjectAuthoring.SmartPropertyDefinition prop = smartobjectDefinition.Properties[node.GetAttribute("name", "")];
                // Unique is separate from Key. It becomes a "unique" service element on the
                // extending object rather than the IsUnique flag.
                if (string.Compare(node.SelectSingleNode("Unique").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "true");
                }
                else
                {
                    smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "false");
                }
                //remove maxsize for binary property
                if (prop.Type == SmartObjectAuthoring.PropertyDefinitionType.Binary)
                {
                    if (smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.ServiceElements.ContainsName("maxsize"))
                    {
                        SmartObjectAuthoring.ServiceElementDefinition element = smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.ServiceElements["maxsize"];
                        smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.RemoveServiceElement(element);
                    }
                }
            }

            //add
            XPathNodeIterator newSOList = navigator.Select("SmartObject/Props/Prop[@status = 'added']");
            // The array has exactly one slot per added Prop and is filled in document order.
            var sopToAdd = new SmartObjectAuthoring.SmartPropertyDefinition[newSOList.Count];

            int j = 0;
            foreach (XPathNavigator node in newSOList)
            {
                // Added properties are built from scratch, and their "unique" element goes on the
                // new definition's own metadata.
                SmartObjectAuthoring.SmartPropertyDefinition obp = new SmartObjectAuthoring.SmartPropertyDefinition();
                obp.Name = node.GetAttribute("name", "");
                obp.Metadata.DisplayName = node.SelectSingleNode("Dispname").Value;
                obp.Metadata.Description = node.SelectSingleNode("Desc").Value;
                var type = new SmartObjectAuthoring.PropertyDefinitionType();
                type = (SmartObjectAuthoring.PropertyDefinitionType)Enum.Parse(type.GetType(), node.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
                obp.Type = type;
                if (string.Compare(node.SelectSingleNode("Key").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    obp.IsUnique = true;
                }
                else
                {
                    obp.IsUnique = false;
                }
                if (string.Compare(node.SelectSingleNode("Required").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    obp.UserRequired = true;
                }
                else
                {
                    obp.UserRequired = false;
                }
                if (string.Compare(node.SelectSingleNode("Unique").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    obp.Metadata.AddServiceElement("unique", "true");
                }
                else
                {
                    obp.Metadata.AddServiceElement("unique", "false");
                }
                sopToAdd[j] = obp;
                ++j;
            }

            // The properties are added in one call, and only when there is at least one.
            if (sopToAdd.Length > 0)
            {
                smartobjectDefinition.AddSmartObjectProperties(sopToAdd);
            }

            //adjust order
            XPathNodeIterator allProList = navigator.Select("SmartObject/Props/Prop[not(@status = 'deleted')]");
            // index2 is a Prop's position among the non-deleted Props in XML order. Only moved or
            // added properties are repositioned. Each step changes indexofProp by one and swaps p
            // with the property at that index. With p at 4 and index2 at 1, it swaps with the
            // properties at 3, 2 and 1.
            int index2 = 0;
            foreach (XPathNavigator node in allProList)
            {
                if (node.GetAttribute("orderChanged", string.Empty) == "true" || node.GetAttribute("status", "") == "added")
                {
                    string name = node.GetAttribute("name", "");
                    SmartObjectAuthoring.SmartPropertyDefinition p = smartobjectDefinition.Properties[name];
                    int indexofProp = smartobjectDefinition.Properties.IndexOf(p);
                    //change order                  
                    if (indexofProp > index2)
                    {
                        while (indexofProp > index2)
                        {
                            indexofProp--;
                            smartobjectDefinition.Properties.Swap(p, smartobjectDefinition.Properties[indexofProp]);
                        }
                    }
                    else if (indexofProp < index2)
                    {
                        while (indexofProp < index2)
                        {
                            indexofProp++;
                            smartobjectDefinition.Properties.Swap(p, smartobjectDefinition.Properties[indexofProp]);
                        }
                    }
                }
                ++index2;
            }

            // Under XPath rules, != against a missing attribute is false. So this selects only
            // Props that carry a status attribute other than deleted, unlike the not(...) test
            // above, which also keeps Props without a status.
            XPathNodeIterator remainProList = navigator.Select("SmartObject/Props/Prop[@status != 'deleted']");
            foreach (XPathNavigator node in remainProList)
            {
                SmartObjectAuthoring.SmartPropertyDefinition prop = smartobjectDefinition.Properties[node.GetAttribute("name", "")];
                if (string.Compare(node.SelectSingleNode("Unique").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "true");
                }
                else
                {
                    smartobjectDefinition.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "false");
                }
                // Each property's type-specific settings are rebuilt after its "unique" element is
                // set.
                SetSmartBoxServiceProperties(node, smartobjectDefinition.ExtendingObject.Properties[prop.Name], prop);
            }

            // The deployment category is read from the root element of the submitted XML.
            SetDeploymentCategory(smartobjectDefinition, xmlDoc.DocumentElement.CreateNavigator());

            var publisher = new SmartObjectAuthoring.SmartObjectDefinitionsPublish();
            //Add associations
            UpdateAssociations(publisher, smartobjectDefinition, xmlDoc, serviceInstanceGuid);
            // UpdateAssociations runs first, so it may place other SmartObjects in the publisher
            // before this definition is added.
            publisher.SmartObjects.Add(smartobjectDefinition);
            // A count above one means associated objects were added, and they are given this
            // object's deployment category.
            if (publisher.SmartObjects.Count > 1)
            {
                //update association category
                UpdateAssociationsCategory(publisher.SmartObjects, smartobjectDefinition.Guid, smartobjectDefinition.DeploymentCategory);
            }
            _managementServer.PublishSmartObjects(publisher.ToPublishXml());
            int cat_id = GetSOCategoryID(smartobjectDefinition.Guid);
            return string.Format("{0}@{1}", smartobjectDefinition.Guid, cat_id);
        }

        /// <summary>
        /// Clears the precision, decimal and size elements, then adds back only those valid for the
        /// property's type. Decimal takes decimal places and encrypted. File takes encrypted. Text
        /// takes constant size, max size, encrypted and language filter. Binary takes language
        /// filter. Every type gets the indexed setting.
        /// </summary>
        internal void SetSmartBoxServiceProperties(XPathNavigator propertyNavigator, SmartObjectAuthoring.ExtendObjectProperty property, SmartObjectAuthoring.SmartPropertyDefinition smartProperty)
        {
            CleanupSmartBoxServiceProperties(property);

            if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.DateTime)
            {
                XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_TIME_PRECISION);
                int result;
                // The value must parse as an integer, but the original text is stored rather than
                // the parsed number.
                if (navigator != null && int.TryParse(navigator.Value, out result))
                {
                    property.Metadata.AddServiceElement(PROPERTY_TIME_PRECISION.ToLowerInvariant(), navigator.Value);
                }
            }

            if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.Decimal)
            {
                XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_DECIMAL_PLACES);
                int result;
                if (navigator != null && int.TryParse(navigator.Value, out result))
                {
                    property.Metadata.AddServiceElement(PROPERTY_DECIMAL_PLACES.ToLowerInvariant(), navigator.Value);
                }

                // Decimal and Text read encrypted from the same child element that File uses.
                SetEncryptedServiceProperty(propertyNavigator, property);
            }

            if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.File)
            {
                SetEncryptedServiceProperty(propertyNavigator, property);
            }

            if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.Text)
            {
                XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_CONSTANT_SIZE);
                bool result;
                // Constant size is stored only when the text parses as a boolean.
                if (navigator != null && bool.TryParse(navigator.Value, out result))
                {
                    property.Metadata.AddServiceElement(PROPERTY_CONSTANT_SIZE.ToLowerInvariant(), navigator.Value);
                }

                navigator = propertyNavigator.SelectSingleNode(PROPERTY_MAX_SIZE);
                int maxSize;
                // Max size must parse as an integer. A non-numeric value leaves the property with
                // no max size, since cleanup already removed the old one.
                if (navigator != null && int.TryParse(navigator.Value, out maxSize))
                {
                    if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.Text)
                    {
                        property.Metadata.AddServiceElement(PROPERTY_MAX_SIZE.ToLowerInvariant(), navigator.Value);
                    }
                }

                SetEncryptedServiceProperty(propertyNavigator, property);
                // The language filter goes on the SmartObject property definition, not on the
                // extending-object property that the other settings use.
                SetLanguageFilterServiceProperty(propertyNavigator, smartProperty);
            }

            if (property.Type == SmartObjectAuthoring.PropertyDefinitionType.Binary)
            {
                SetLanguageFilterServiceProperty(propertyNavigator, smartProperty);
            }

            // Indexed property
            SetIndexedServiceProperty(propertyNavigator, property);
        }

        /// <summary>
        /// Adds the indexed element only for a parseable boolean. Cleanup does not remove it, so a
        /// missing or invalid value leaves any existing entry alone.
        /// </summary>
        internal void SetIndexedServiceProperty(XPathNavigator propertyNavigator, SmartObjectAuthoring.ExtendObjectProperty property)
        {
            XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_INDEXED);
            bool result;
            if (navigator != null && bool.TryParse(navigator.Value, out result))
            {
                property.Metadata.AddServiceElement(PROPERTY_INDEXED.ToLowerInvariant(), navigator.Value);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one can also remove its element. A failed parse leaves
        /// result false, so an unparseable value removes the filter just as "false" does. A missing
        /// element changes nothing.
        /// </summary>
        internal void SetLanguageFilterServiceProperty(XPathNavigator propertyNavigator, SmartObjectAuthoring.SmartPropertyDefinition property)
        {
            XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_LANGUAGE_FILTER);
            if (navigator != null)
            {
                bool result;
                bool.TryParse(navigator.Value, out result);

                if (result)
                {
                    property.Metadata.AddServiceElement(PROPERTY_LANGUAGE_FILTER.ToLowerInvariant(), navigator.Value);
                    return;
                }

                if (result == false && property.Metadata.ServiceElements.ContainsName(PROPERTY_LANGUAGE_FILTER.ToLowerInvariant()))
                {
                    SmartObjectAuthoring.ServiceElementDefinition element = property.Metadata.ServiceElements[PROPERTY_LANGUAGE_FILTER.ToLowerInvariant()];
                    property.Metadata.RemoveServiceElement(element);
                }
            }
        }

        /// <summary>
        ///  Set the encrypted service property
        /// </summary>
        /// <param name="propertyNavigator">navigator of the edited property</param>
        /// <param name="property">extending object property that receives the setting</param>
        internal void SetEncryptedServiceProperty(XPathNavigator propertyNavigator, SmartObjectAuthoring.ExtendObjectProperty property)
        {
            // Encrypted is not removed by cleanup, so only a present, parseable boolean changes
            // it.
            XPathNavigator navigator = propertyNavigator.SelectSingleNode(PROPERTY_ENCRYPTED);
            bool result;
            if (navigator != null && bool.TryParse(navigator.Value, out result))
            {
                property.Metadata.AddServiceElement(PROPERTY_ENCRYPTED.ToLowerInvariant(), navigator.Value);
            }
        }

        // Cleanup service properties
        internal void CleanupSmartBoxServiceProperties(SmartObjectAuthoring.ExtendObjectProperty property)
        {
            // Only these four size and precision entries are cleared. The unique, encrypted,
            // indexed and language filter elements are left for their own setters.
            if (property.Metadata.ServiceElements.ContainsName(PROPERTY_TIME_PRECISION.ToLowerInvariant()))
            {
                property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_TIME_PRECISION.ToLowerInvariant()]);
            }
            if (property.Metadata.ServiceElements.ContainsName(PROPERTY_DECIMAL_PLACES.ToLowerInvariant()))
            {
                property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_DECIMAL_PLACES.ToLowerInvariant()]);
            }
            if (property.Metadata.ServiceElements.ContainsName(PROPERTY_CONSTANT_SIZE.ToLowerInvariant()))
            {
                property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_CONSTANT_SIZE.ToLowerInvariant()]);
            }
            if (property.Metadata.ServiceElements.ContainsName(PROPERTY_MAX_SIZE.ToLowerInvariant()))
            {
                property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_MAX_SIZE.ToLowerInvariant()]);
            }
        }

        #endregion
    }
}
