using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.XPath;
using System.Linq;
using System.Web;

using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Client;
using System.Data;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using System.Globalization;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// Class used to design SmartObjects
	/// </summary>
	public partial class SmartObjectDesigner : IDisposable
	{
		/// <summary>
		/// Updates the SO in the Richdialog
		/// </summary>
		/// <param name="guid">The SO id.</param>
		/// <param name="soXml">The xml of the SO</param>
		/// <param name="serviceInstanceGuid"></param>
		/// <returns>Returns the SO id and the category id.</returns>
		internal string UpdateSimpleSO(Guid guid, string soXml, string serviceInstanceGuid = null)
		{
			// The definition is loaded fresh from the server, so every change below is applied to
			// the current server copy, not to a cached one.
			var soDef = SmartObjectDefinition.Create(_managementServer.GetSmartObjectDefinition(false, guid));

			var doc = XmlHelper.CreateXmlDocument(soXml);
			var nav = doc.CreateNavigator();

			var nameNode = doc.SelectSingleNode("SmartObject/Dispname");
			var name = nameNode.FirstChild.Value;

			// The name is validated only when it changed, so an unchanged existing name is never
			// rejected as a duplicate of itself.
			if (soDef.Metadata.DisplayName != name)
				ValidateName(name, GetErrorMessage);

			var descriptionNode = doc.SelectSingleNode("SmartObject/Desc");
			// An empty Desc element has no text child, so the description becomes an empty string
			// instead of failing.
			var description = descriptionNode.FirstChild != null ? descriptionNode.FirstChild.Value : "";

			soDef.Metadata.DisplayName = name;
			soDef.Metadata.Description = description;

			//Delete
			var deletePropNodes = doc.SelectNodes("SmartObject/Props/Prop[@status = 'deleted']");
			var index = 0;

			// The index advances only when nothing is removed, because a removal shifts the next
			// property into the current slot.
			while (index < soDef.Properties.Count)
			{
				var propertyName = soDef.Properties[index].Name;

				var deleted = false;
				for (var i = 0; i < deletePropNodes.Count; i++)
				{
					if (deletePropNodes.Item(i).Attributes["name"].Value == propertyName)
					{
						deleted = true;
						break;
					}
				}

				if (!deleted)
				{
					// A property missing from the XML counts as deleted, so the XML must list
					// every property that should remain.
					deleted = doc.SelectSingleNode("SmartObject/Props/Prop[@name = " + XmlHelper.XPathParameterEncode(propertyName) + "]") == null;

					// A property marked 'added' that already exists is removed here and created
					// again from its XML in the add step.
					if (!deleted)
						deleted = doc.SelectSingleNode("SmartObject/Props/Prop[@name = " + XmlHelper.XPathParameterEncode(propertyName) + " and @status = 'added']") != null;
				}

				if (deleted)
				{
					DeleteFromSO(propertyName, soDef);

					//delete can be before/after rename
					soDef.Properties.Remove(soDef.Properties[index]);
					// The extending object keeps its own property list by name, so it is cleaned
					// up alongside the definition.
					soDef.ExtendingObject.Properties.Remove(soDef.ExtendingObject.Properties[propertyName]);
				}
				else
					index++;
			}

			//Update
			var propNodes = nav.Select("SmartObject/Props/Prop[@status = 'edited']");
			foreach (XPathNavigator propNode in propNodes)
			{
				var prop = soDef.Properties[propNode.GetAttribute("name", "")];

				prop.Metadata.DisplayName = propNode.SelectSingleNode("Dispname").Value;
				prop.Metadata.Description = propNode.SelectSingleNode("Desc").Value;

				var propertyType = PropertyDefinitionType.Text;

				// Designer type names are flattened before parsing, for example "Date/Time"
				// becomes "datetime", which parses case-insensitively to DateTime. A name with no
				// matching enum member makes Enum.Parse throw.
				string propDataType = propNode.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", "");
				propertyType = (PropertyDefinitionType)System.Enum.Parse(propertyType.GetType(), propDataType, true);
				prop.Type = propertyType;

				// Only "true" in any letter case sets the flag; any other text, including empty,
				// clears it.
				if (string.Compare(propNode.SelectSingleNode("Key").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					prop.IsUnique = true;
				else
					prop.IsUnique = false;

				if (string.Compare(propNode.SelectSingleNode("Required").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					prop.UserRequired = true;
				else
					prop.UserRequired = false;
			}

			// The extend-object name is set after the type and flag edits and before the extending
			// object's properties are touched in the next loop.
			if (propNodes.Count > 0)
				soDef.SetExtendObjectName();

			// This second pass runs after SetExtendObjectName, so the extending object is read
			// only once the edited properties are in place.
			foreach (XPathNavigator propNode in propNodes)
			{
				var prop = soDef.Properties[propNode.GetAttribute("name", "")];

				if (string.Compare(propNode.SelectSingleNode("Unique").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "true");
				else
					soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "false");

				// If this is an attachment remove the maxsize value
				if (prop.Type == PropertyDefinitionType.Attachment)
				{
					if (soDef.ExtendingObject.Properties[prop.Name].Metadata.ServiceElements.ContainsName("maxsize"))
					{
						// Now remove it (if its there)
						var ele = soDef.ExtendingObject.Properties[prop.Name].Metadata.ServiceElements["maxsize"];
						soDef.ExtendingObject.Properties[prop.Name].Metadata.RemoveServiceElement(ele);
					}
				}
			}

			//Add
			var addPropNodes = nav.Select("SmartObject/Props/Prop[@status = 'added']");

			// The array is sized from the node count so each added node fills exactly one slot in
			// document order.
			var newProperties = new SmartPropertyDefinition[addPropNodes.Count];

			var i1 = 0;
			foreach (XPathNavigator propNode in addPropNodes)
			{
				var smartPropertyDefinition = new SmartPropertyDefinition
				{
					Name = propNode.GetAttribute("name", "")
				};

				smartPropertyDefinition.Metadata.DisplayName = propNode.SelectSingleNode("Dispname").Value;
				smartPropertyDefinition.Metadata.Description = propNode.SelectSingleNode("Desc").Value;

				var propertyType = PropertyDefinitionType.Text;

				string propDataType = propNode.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", "");
				propertyType = (PropertyDefinitionType)System.Enum.Parse(propertyType.GetType(), propDataType, true);
				smartPropertyDefinition.Type = propertyType;

				if (string.Compare(propNode.SelectSingleNode("Key").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					smartPropertyDefinition.IsUnique = true;
				else
					smartPropertyDefinition.IsUnique = false;

				if (string.Compare(propNode.SelectSingleNode("Required").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					smartPropertyDefinition.UserRequired = true;
				else
					smartPropertyDefinition.UserRequired = false;

				if (string.Compare(propNode.SelectSingleNode("Unique").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					smartPropertyDefinition.Metadata.AddServiceElement("unique", "true");
				else
					smartPropertyDefinition.Metadata.AddServiceElement("unique", "false");

				newProperties[i1] = smartPropertyDefinition;
				i1++;
			}

			// AddSmartObjectProperties is skipped when no property was added.
			if (newProperties.Length != 0)
				soDef.AddSmartObjectProperties(newProperties);

			//General nodelist
			var generalNodes = nav.Select("SmartObject/Props/Prop[not(@status = 'deleted')]");

			// i1 is the target position, taken from the order of the Prop nodes in the document.
			// Deleted nodes do not advance it, because the XPath leaves them out.
			i1 = 0;
			foreach (XPathNavigator propNode in generalNodes)
			{
				// Added properties are always repositioned, since AddSmartObjectProperties gives
				// no guarantee of where they land.
				if (propNode.GetAttribute("orderChanged", "") == "true" || propNode.GetAttribute("status", "") == "added")
				{
					var propName = propNode.GetAttribute("name", "");
					var prop = soDef.Properties[propName];

					var oldIndex = soDef.Properties.IndexOf(prop);

					// The property moves one step per swap, so the properties it passes keep their
					// relative order. For example, a property at index 4 with target 1 swaps with
					// 3, then 2, then 1.
					if (oldIndex > i1)
					{
						while (oldIndex > i1)
						{
							oldIndex--;
							soDef.Properties.Swap(prop, soDef.Properties[oldIndex]);
						}
					}
					else if (oldIndex < i1)
					{
						while (oldIndex < i1)
						{
							oldIndex++;
							soDef.Properties.Swap(prop, soDef.Properties[oldIndex]);
						}
					}
				}

				i1++;
			}

			// This pass covers added and unchanged properties as well as edited ones, so every
			// remaining property gets its unique flag and storage options on the extending object.
			var updateNodes = nav.Select("SmartObject/Props/Prop[@status != 'deleted']");
			foreach (XPathNavigator updateNode in updateNodes)
			{
				var prop = soDef.Properties[updateNode.GetAttribute("name", "")];
				if (string.Compare(updateNode.SelectSingleNode("Unique").InnerXml, true.ToString(), true, CultureInfo.InvariantCulture) == 0)
					soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "true");
				else
					soDef.ExtendingObject.Properties[prop.Name].Metadata.AddServiceElement("unique", "false");

				SetSmartBoxServiceProperties(updateNode, soDef.ExtendingObject.Properties[prop.Name]);
			}

			// The deployment category is set before associations are updated, because
			// UpdateAssociationsCategory below reads soDef.DeploymentCategory.
			SetDeploymentCategory(soDef, doc.DocumentElement.CreateNavigator());

			var publish = new SmartObjectDefinitionsPublish();

			UpdateAssociations(publish, soDef, doc, serviceInstanceGuid);

			publish.SmartObjects.Add(soDef);

			// A count above one means associated SmartObjects were added to the publish set, and
			// they get the same category.
			if (publish.SmartObjects.Count > 1)
				UpdateAssociationsCategory(publish.SmartObjects, soDef.Guid, soDef.DeploymentCategory);

			_managementServer.PublishSmartObjects(publish.ToPublishXml());

			var soCategoryId = GetSOCategoryID(soDef.Guid);
			// The result has the form "{guid}@{categoryId}".
			return $"{soDef.Guid.ToString()}@{soCategoryId}";
		}

		/// <summary>
		/// Rebuilds the storage options for one property from its XML node. Options that belong to
		/// other types are cleared first, so changing a property's type leaves no stale value
		/// behind.
		/// </summary>
		internal void SetSmartBoxServiceProperties(XPathNavigator propertyNavigator, ExtendObjectProperty property)
		{
			CleanupSmartBoxServiceProperties(property);

			// If this is a DateTime
			if (property.Type == PropertyDefinitionType.DateTime)
			{
				// Set the Time Precision value on the service data if one exists in the XML
				var timePrecisionNavigator = propertyNavigator.SelectSingleNode(PROPERTY_TIME_PRECISION);
				// A value that does not parse as an integer is ignored, so the option stays
				// removed after the cleanup.
				if (timePrecisionNavigator != null && int.TryParse(timePrecisionNavigator.Value, out _))
				{
					// Service element names are stored in lower case, the same form the cleanup
					// looks up.
					property.Metadata.AddServiceElement(PROPERTY_TIME_PRECISION.ToLowerInvariant(), timePrecisionNavigator.Value);
				}
			}
			// If this is a Number
			if (property.Type == PropertyDefinitionType.Number)
			{
				// Set the Decimal Places value on the service data if one exists in the XML
				var decimalPlacesNavigator = propertyNavigator.SelectSingleNode(PROPERTY_DECIMAL_PLACES);
				if (decimalPlacesNavigator != null && int.TryParse(decimalPlacesNavigator.Value, out _))
				{
					property.Metadata.AddServiceElement(PROPERTY_DECIMAL_PLACES.ToLowerInvariant(), decimalPlacesNavigator.Value);
				}

				// Set the Encrypted value on the service data if one exists in the XML
				SetEncryptedServiceProperty(propertyNavigator, property);
			}
			// If this is a Memo
			if (property.Type == PropertyDefinitionType.Memo)
			{
				// Set the Encrypted value on the service data if one exists in the XML
				SetEncryptedServiceProperty(propertyNavigator, property);
			}
			// If this is Text
			if (property.Type == PropertyDefinitionType.Text)
			{
				// Set the Constant Size value on the service data if one exists in the XML
				var constantSizeNavigator = propertyNavigator.SelectSingleNode(PROPERTY_CONSTANT_SIZE);
				// Constant size accepts only "true" or "false"; any other text is skipped.
				if (constantSizeNavigator != null && bool.TryParse(constantSizeNavigator.Value, out _))
				{
					property.Metadata.AddServiceElement(PROPERTY_CONSTANT_SIZE.ToLowerInvariant(), constantSizeNavigator.Value);
				}

				// Set the Size value on the service data if one exists in the XML
				var maxSizeNavigator = propertyNavigator.SelectSingleNode(PROPERTY_MAX_SIZE);
				if (maxSizeNavigator != null && int.TryParse(maxSizeNavigator.Value, out _))
				{
					property.Metadata.AddServiceElement(PROPERTY_MAX_SIZE.ToLowerInvariant(), maxSizeNavigator.Value);
				}

				// Set the Encrypted value on the service data if one exists in the XML
				SetEncryptedServiceProperty(propertyNavigator, property);
			}

			// Set the Indexed value on the service data if one exists in the XML
			SetIndexedServiceProperty(propertyNavigator, property);
		}

		internal void SetIndexedServiceProperty(XPathNavigator propertyNavigator, ExtendObjectProperty property)
		{
			// Set the Indexed value on the service data if one exists in the XML
			var indexedNavigator = propertyNavigator.SelectSingleNode(PROPERTY_INDEXED);
			if (indexedNavigator != null && bool.TryParse(indexedNavigator.Value, out _))
			{
				property.Metadata.AddServiceElement(PROPERTY_INDEXED.ToLowerInvariant(), indexedNavigator.Value);
			}
		}

		internal void SetEncryptedServiceProperty(XPathNavigator propertyNavigator, ExtendObjectProperty property)
		{
			var encryptedNavigator = propertyNavigator.SelectSingleNode(PROPERTY_ENCRYPTED);
			if (encryptedNavigator != null && bool.TryParse(encryptedNavigator.Value, out _))
			{
				property.Metadata.AddServiceElement(PROPERTY_ENCRYPTED.ToLowerInvariant(), encryptedNavigator.Value);
			}
		}

		/// <summary>
		/// This only removes elements that are present, so it can run on a property that never had
		/// these options.
		/// </summary>
		internal void CleanupSmartBoxServiceProperties(ExtendObjectProperty property)
		{
			// Cleanup Date/Time and Number service propeties if they exist
			if (property.Metadata.ServiceElements.ContainsName(PROPERTY_TIME_PRECISION.ToLowerInvariant()))
			{
				property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_TIME_PRECISION.ToLowerInvariant()]);
			}
			if (property.Metadata.ServiceElements.ContainsName(PROPERTY_DECIMAL_PLACES.ToLowerInvariant()))
			{
				property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_DECIMAL_PLACES.ToLowerInvariant()]);
			}

			// Cleanup Text Size service propeties if they exist
			if (property.Metadata.ServiceElements.ContainsName(PROPERTY_CONSTANT_SIZE.ToLowerInvariant()))
			{
				property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_CONSTANT_SIZE.ToLowerInvariant()]);
			}
			if (property.Metadata.ServiceElements.ContainsName(PROPERTY_MAX_SIZE.ToLowerInvariant()))
			{
				property.Metadata.RemoveServiceElement(property.Metadata.ServiceElements[PROPERTY_MAX_SIZE.ToLowerInvariant()]);
			}
		}
	}
}
