using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Data;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SourceCode.Data.SmartObjectsClient;
using SourceCode.Data.SourceCodeHelps;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Forms;
using SourceCode.Forms.Management;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Rendering.Web;
using SourceCode.Forms.Web.Controls;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Utilities.Layout.Common;
using SourceCode.WebDesigner.Management;
using SourceCode.Xml;

using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.AppFramework
{
	public partial class SmartObjectDesigner : IDisposable
	{
		internal string CreateCompositeSO(string soXml, string defaultServiceInstanceGuid = null)
		{
			// Create a new SmartObject definition
			SmartObjectDefinition so = new SmartObjectDefinition();
			so.Mode = SmartObjectDefinitionMode.New;

			// Load the supplied SmartObject XML
			XmlDocument soXmlDoc = new XmlDocument
			                       	{
			                       		PreserveWhitespace = false
			                       	};
			XmlHelper.LoadXmlDocument(soXmlDoc, soXml);

			// Dispname must contain text; an empty element has no FirstChild. Desc below may be
			// empty and then yields "".
			string displayName = soXmlDoc.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;

			// Validate if display name used in the SO is unique
			ValidateName(displayName, GetErrorMessage);

			XmlNode descNode = soXmlDoc.SelectSingleNode("SmartObject/Desc");
			string description = (descNode.FirstChild != null) ? descNode.FirstChild.Value : "";

			// Let's create a navigator position on the "SmartObject" node
			XPathNavigator nav = soXmlDoc.DocumentElement.CreateNavigator();
			XPathNodeIterator xNI;

			// Check to see if there are any smart properties
			// we need to look at, we will then need to extend an object
			// if there are properties for us to extend
			bool needToExtendObject = false;
			XPathNodeIterator iterator = nav.Select("Props/Prop[Smartbox = 'true']");
			if (iterator.Count > 0)
			{
				needToExtendObject = true;
#region Create SO extended properties

				if (string.IsNullOrEmpty(defaultServiceInstanceGuid))
				{
					defaultServiceInstanceGuid = System.Configuration.ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"];
				}

				// The GUID comes from the argument or, if it is null or empty, from the
				// DefaultServiceInstanceGuid app setting. A missing or malformed value makes the
				// Guid constructor throw.
				ServiceInstance serviceInstance = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(defaultServiceInstanceGuid), ""));
				ExtendObject extObj = serviceInstance.GetCreateExtender("Default");

				// Overwrite any service object lookup name with the SO sys name
				extObj.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(displayName);
				extObj.Metadata.DisplayName = displayName;
				extObj.Metadata.Description = description;

				foreach (XPathNavigator nav1 in iterator)
				{
					ExtendObjectProperty newProp = new ExtendObjectProperty();
					newProp.Name = nav1.GetAttribute("name", "");
					newProp.Metadata.DisplayName = nav1.SelectSingleNode("Dispname").Value;
					newProp.Metadata.Description = nav1.SelectSingleNode("Desc").Value;
					PropertyDefinitionType propDType = PropertyDefinitionType.Text;
					// The type text is trimmed, lowercased and stripped of "/" before a
					// case-insensitive parse, so "Date/Time" becomes "datetime". Text that matches
					// no member makes Enum.Parse throw.
					propDType = (PropertyDefinitionType)Enum.Parse(propDType.GetType(), nav1.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
					newProp.Type = propDType;
					// A key of type Identity becomes the identifier. Any other key becomes a
					// custom property. Non-key properties are auto-mapped.
					if (string.Compare(nav1.SelectSingleNode("Key").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					{
						if (newProp.Type.Equals(PropertyDefinitionType.Identity))
						{
							newProp.ExtendType = ExtendPropertyType.Identifier;
						}
						else
						{
							newProp.ExtendType = ExtendPropertyType.Custom;
						}
					}
					else
					{
						newProp.ExtendType = ExtendPropertyType.AutoMapProperty;
						if (string.Compare(nav1.SelectSingleNode("Unique").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
						{
							// set as unique
							newProp.Metadata.AddServiceElement("unique", "true");
						}
					}

					extObj.Properties.Add(newProp);
				}

				// The definition is built from the extender, which creates the smartbox properties
				// that the later loop looks up by name in so.Properties and
				// so.ExtendingObject.Properties.
				so.Create(extObj, SmartObjectDefinitionType.Basic);
#endregion
			}
			else
			{
				// With no smartbox properties there is no extender, so the name and metadata are
				// set directly. Later method pruning is skipped as well.
				so.Name = this.CreateUniqueSmartObjectSystemNameFromDisplayName(displayName);
				so.Metadata.DisplayName = displayName;
				so.Metadata.Description = description;
			}

			// Update properties for custom properties
			xNI = nav.Select("Props/Prop[Smartbox = 'false']");
			if (xNI.Count > 0)
			{
				foreach (XPathNavigator nav1 in xNI)
				{
					SmartPropertyDefinition prop = new SmartPropertyDefinition();

					prop.Name = nav1.GetAttribute("name", "");

					this.SetPropertiesDetails(prop, nav1);

					so.Properties.Add(prop);
				}
			}

			// Loop through properties and setup details
			foreach (XPathNavigator propNav in nav.Select("Props/Prop"))
			{
				// Setup service properties for smartbox properties
				if (string.Compare(propNav.SelectSingleNode("Smartbox").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					// if prop is required
					if (propNav.SelectSingleNode("Required").Value == "true")
					{
						// Required must be exactly lowercase "true". Smartbox and Key are compared
						// case-insensitively.
						so.Properties[propNav.GetAttribute("name", "")].UserRequired = true;
					}

					// if prop is auto mapping and is unique
					if (propNav.SelectSingleNode("Unique").Value.ToLower() == "true")
					{
						so.ExtendingObject.Properties[propNav.GetAttribute("name", "")].Metadata.AddServiceElement("unique", "true");
					}

					SmartPropertyDefinition smProp = so.Properties[propNav.GetAttribute("name", "")];
					SetSmartBoxServiceProperties(propNav, so.ExtendingObject.Properties[propNav.GetAttribute("name", "")], smProp);
				}
				else
				{
					// Don't attempt to look up for Service 
					SmartPropertyDefinition prop = so.Properties[propNav.GetAttribute("name", "")];

					// Cannot have custom "Default-Language" filter on Image or Binary data types, so only attempt to apply this for textual data types (for now).
					if (prop.Type == PropertyDefinitionType.Memo || prop.Type == PropertyDefinitionType.Text)
					{
						// Sets the _languageid_ property
						this.SetLanguageFilterServiceProperty(propNav, prop);
					}
				}
			}

			// Setup methods for CompositeSO.  
			// Needs to be done before for loop that loads source SO methods since it uses the methods in the source SO for details.
			if (needToExtendObject)
			{
				XmlNodeList soMethodsForDefaultSbObject = soXmlDoc.SelectNodes("/SmartObject/Methods/Method/Svcs/Svc[SvcObj = 'defaultSbObject']");

				// If data source type OTHER THAN SO was selected, remove methods for the source SO.
				for (int i = so.Methods.Count - 1; i >= 0; i--)
				{
					// Get smart object method Id
					string SmartObjectMethodId = so.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0].Name;

					// Find smart object method in corresponding smartobject method list
					int methodIndex = -1;
					// Matching compares the trimmed SvcMethod text with the first method of the
					// first service object in the method's first execution block. The first match
					// wins.
					for (int x = 0; x < soMethodsForDefaultSbObject.Count; x++)
					{
						if (soMethodsForDefaultSbObject[x].SelectSingleNode("SvcMethod").InnerXml.Trim() == SmartObjectMethodId)
						{
							methodIndex = x;
							break;
						}
					}

					if (methodIndex > -1)
					{
						// Update method's display name
						string methodDisplayName = soMethodsForDefaultSbObject[methodIndex].SelectSingleNode("../../Dispname").FirstChild.Value;

						// The display name comes from the Dispname of the Method element that owns
						// the matched Svc, two levels up.
						so.Methods[i].Metadata.DisplayName = methodDisplayName;
					}
					else
					{
						// The loop counts down so that removing the method at i leaves the indexes
						// still to be visited unchanged. A method that the extender created and
						// that no Svc with SvcObj 'defaultSbObject' names is dropped here. If the
						// XML lists it again, the method loop below re-creates it as a new method.
						so.Methods.RemoveAt(i);
					}
				}
			}

			// Get methods 
			foreach (XPathNavigator methodNav in nav.Select("Methods/Method"))
			{
				SmartMethodDefinition method;

				// Check to see if the Method already exists, if so use it, otherwise create a new method.
				string methodName = methodNav.GetAttribute("name", "");
				// A method that already exists keeps its definition and only gets parameters,
				// service mapping and joins. A new method gets its full details from
				// SetMethodDetails.
				if (!so.Methods.ContainsName(methodName))
				{
					method = new SmartMethodDefinition();
					so.Methods.Add(method);
					method.Name = methodName;

					// Set method options
					SetMethodDetails(method, methodNav, soXmlDoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + XmlHelper.XPathParameterEncode(method.Name) + "]"));
				}
				else
				{
					method = so.Methods[methodName];

					// Set parameters
					DoParameters(method, methodNav.SelectSingleNode("Params"), soXmlDoc.SelectSingleNode("SmartObject/Methods/Method[@name=" + XmlHelper.XPathParameterEncode(methodName) + "]/Params"));

					// Set the service properties
					this.MapServiceMethod(method, methodNav);

					// Set association property maps between the CompositeSO and the 
					// source SmartObject.
					this.DoServiceJoins(method, methodNav);
				}
			}

			// The DefaultListMethod element must be present. If it is empty, or names a method
			// that is not on the object, no default list method is set.
			string defaultListMethodName = nav.SelectSingleNode("DefaultListMethod").InnerXml;
			if (!string.IsNullOrEmpty(defaultListMethodName) && so.Methods.Contains(defaultListMethodName))
			{
				so.Default.AddDefaultMethod(DefaultMethodType.List, so.Methods[defaultListMethodName]);
			}

			this.SetDeploymentCategory(so, nav);

			// Create a new SmartObject publish container
			SmartObjectDefinitionsPublish sob = new SmartObjectDefinitionsPublish();
			sob.SmartObjects.Add(so);

			// Create associations for SmartObject
			this.CreateAssociations(sob, so, nav.Select("Assocs/Assoc[@status = 'added']"), defaultServiceInstanceGuid);

			// More than one entry means CreateAssociations added associated SmartObjects to the
			// publish container. UpdateAssociationsCategory skips the root by GUID.
			if (sob.SmartObjects.Count > 1)
			{
				// We have created associations.  Make sure those also have the same Category as the root SO.
				this.UpdateAssociationsCategory(sob.SmartObjects, so.Guid, so.DeploymentCategory);
			}

			// Publish SmartObject to Server
			this._managementServer.PublishSmartObjects(sob.ToPublishXml());

			// Send back finish message to client
			int categoryID = GetSOCategoryID(so.Guid);
			// The category ID is read from the server after publishing. The result looks like
			// "<guid>@7".
			return string.Format("{0}@{1}", so.Guid, categoryID);
		}

		/// <summary>
		/// Every Prop becomes an extend property. There is no Smartbox split, and the unique flag
		/// is applied only in the second loop. The service instance always comes from the
		/// DefaultServiceInstanceGuid app setting.
		/// </summary>
		internal string CreateSimpleSO(string soXml)
		{
			ServiceInstance serviceInstance = ServiceInstance.Create(this._managementServer.GetServiceInstanceForExtend(new Guid(System.Configuration.ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]), ""));

			ExtendObject extObj = serviceInstance.GetCreateExtender("Default");

			XmlDocument soXmlDoc = new XmlDocument
			                       	{
			                       		PreserveWhitespace = false
			                       	};
			XmlHelper.LoadXmlDocument(soXmlDoc, soXml);

			string displayName = soXmlDoc.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;

			// Validate if display name used in the SO is unique
			ValidateName(displayName, this.GetErrorMessage);

			XmlNode descNode = soXmlDoc.SelectSingleNode("SmartObject/Desc");
			string description = (descNode.FirstChild != null) ? descNode.FirstChild.Value : "";
#region Create SO extended properties

			// Overwrite any service object lookup name with the SO sys name
			extObj.Name = this.CreateUniqueSmartObjectSystemNameFromDisplayName(displayName);
			extObj.Metadata.DisplayName = displayName;
			extObj.Metadata.Description = description;

			// let's create a navigator position on the "SmartObject" node
			XPathNavigator nav = soXmlDoc.DocumentElement.CreateNavigator();

			// Create ExtendObjectProperties first so they are hooked up properly
			XPathNodeIterator iterator = nav.Select("Props/Prop");
			foreach (XPathNavigator navProp in iterator)
			{
				ExtendObjectProperty newProp = new ExtendObjectProperty();
				newProp.Name = navProp.GetAttribute("name", "");
				newProp.Metadata.DisplayName = navProp.SelectSingleNode("Dispname").Value;
				newProp.Metadata.Description = navProp.SelectSingleNode("Desc").Value;
				PropertyDefinitionType propDType = PropertyDefinitionType.Text;
				propDType = (PropertyDefinitionType)Enum.Parse(propDType.GetType(), navProp.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
				newProp.Type = propDType;
				if (string.Compare(navProp.SelectSingleNode("Key").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
				{
					if (newProp.Type.Equals(PropertyDefinitionType.Identity))
					{
						newProp.ExtendType = ExtendPropertyType.Identifier;
					}
					else
					{
						newProp.ExtendType = ExtendPropertyType.Custom;
					}
				}
				else
				{
					newProp.ExtendType = ExtendPropertyType.AutoMapProperty;
				}

				extObj.Properties.Add(newProp);
			}

			// Now create the SmartObject... this must be done before properties are setup correctly
			SmartObjectDefinition so = new SmartObjectDefinition();
			so.Create(extObj, SmartObjectDefinitionType.Basic);

			// Loop through properties and setup details
			foreach (XPathNavigator propNav in iterator)
			{
				// Setup service properties
				if (propNav.SelectSingleNode("Required").Value == "true")
				{
					so.Properties[propNav.GetAttribute("name", "")].UserRequired = true;
				}

				if (propNav.SelectSingleNode("Unique").Value.ToLower() == "true")
				{
					so.ExtendingObject.Properties[propNav.GetAttribute("name", "")].Metadata.AddServiceElement("unique", "true");
				}

				SmartPropertyDefinition smProp = so.Properties[propNav.GetAttribute("name", "")];
				SetSmartBoxServiceProperties(propNav, so.ExtendingObject.Properties[propNav.GetAttribute("name", "")], smProp);
			}
#endregion

			// Do this after setup, to prevent saving issues
			so.Mode = SmartObjectDefinitionMode.WizardLocked;

			this.SetDeploymentCategory(so, nav);

			// Create a new SmartObject publish container
			SmartObjectDefinitionsPublish sob = new SmartObjectDefinitionsPublish();
			sob.SmartObjects.Add(so);

			// Create associations for SmartObject
			this.CreateAssociations(sob, so, nav.Select("Assocs/Assoc[@status = 'added']"), null);

			if (sob.SmartObjects.Count > 1)
			{
				// We have created associations.  Make sure those also have the same Category as the root SO.
				this.UpdateAssociationsCategory(sob.SmartObjects, so.Guid, so.DeploymentCategory);
			}

			// Publish SmartObject to Server
			this._managementServer.PublishSmartObjects(sob.ToPublishXml());

			// Send back finish message to client
			int categoryID = GetSOCategoryID(so.Guid);

			return string.Format("{0}@{1}", so.Guid, categoryID);
		}

		/// <summary>
		/// Publishes a copy of an existing SmartObject under a new unique system name and the given
		/// display name and category. Returns the copy's Guid.
		/// </summary>
		internal Guid CloneSmartObject(Guid SOID, string SOName, string SODesc, int CategoryID)
		{
			ValidateName(SOName, this.GetErrorMessage);

			string cloneSOXMLString = this._managementServer.GetSmartObjectDefinition(false, SOID);

			XmlDocument cloneSOXmlDoc = new XmlDocument
			                            	{
			                            		PreserveWhitespace = false
			                            	};
			XmlHelper.LoadXmlDocument(cloneSOXmlDoc, cloneSOXMLString);

			cloneSOXmlDoc.DocumentElement.SetAttribute("name", this.CreateUniqueSmartObjectSystemNameFromDisplayName(SOName));

			cloneSOXmlDoc.SelectSingleNode("smartobjectroot/metadata/display/displayname").InnerText = SOName;
			// A null SODesc keeps the source description. An empty string clears it.
			if (SODesc != null)
			{
				cloneSOXmlDoc.SelectSingleNode("smartobjectroot/metadata/display/description").InnerText = SODesc;
			}

			var cloneSO = (SmartObjectDefinition)((ICloneable)SmartObjectDefinition.Create(cloneSOXmlDoc.OuterXml)).Clone();
			cloneSO.SetExtendObjectName();

			// Composite and method-set type flags are removed and Basic is ensured, so the copy is
			// always published as a Basic SmartObject.
			if (cloneSO.Types.Contains(SmartObjectDefinitionType.CompositeSO))
			{
				cloneSO.Types.Remove(SmartObjectDefinitionType.CompositeSO);
			}

			if (cloneSO.Types.Contains(SmartObjectDefinitionType.ManualCompositeSO))
			{
				cloneSO.Types.Remove(SmartObjectDefinitionType.ManualCompositeSO);
			}

			if (cloneSO.Types.Contains(SmartObjectDefinitionType.MethodSet))
			{
				cloneSO.Types.Remove(SmartObjectDefinitionType.MethodSet);
			}

			if (!cloneSO.Types.Contains(SmartObjectDefinitionType.Basic))
			{
				cloneSO.Types.Add(SmartObjectDefinitionType.Basic);
			}

			CategoryHelper categoryHelper = new CategoryHelper(this._managementServer.Connection);
			CategoryHelper.Category categoryDetails = categoryHelper.GetCategory(CategoryID);
			// This uses the category's path, not its ID, as the deployment category.
			this.SetDeploymentCategory(cloneSO, categoryDetails.Path);

			SmartObjectDefinitionsPublish sob = new SmartObjectDefinitionsPublish();
			sob.SmartObjects.Add(cloneSO);

			this._managementServer.PublishSmartObjects(sob.ToPublishXml());

			return cloneSO.Guid;
		}

		/// <summary>
		/// The Category element is HTML-decoded, so "a &amp;amp; b" becomes "a &amp; b". If the
		/// element is absent, the oldCategory attribute on the SmartObject element is used. A
		/// missing attribute gives an empty string and turns the deployment category off.
		/// </summary>
		private void SetDeploymentCategory(SmartObjectDefinition soDef, XPathNavigator xnav)
		{
			ThrowHelper.CheckNull("soDef", soDef);
			ThrowHelper.CheckNull("xnav", xnav);

			// Set Deployment category
			string category = string.Empty;
			if (xnav.SelectSingleNode("Category") != null)
			{
				category = HttpUtility.HtmlDecode(xnav.SelectSingleNode("Category").Value);
			}
			else
			{
				category = xnav.GetAttribute("oldCategory", "");
			}

			this.SetDeploymentCategory(soDef, category);
		}

		private void SetDeploymentCategory(SmartObjectDefinition soDef, string category)
		{
			ThrowHelper.CheckNull("soDef", soDef);

			// A null or empty category only clears UseDeploymentCategory. Any DeploymentCategory
			// value already on the definition stays as it is.
			if (!string.IsNullOrEmpty(category))
			{
				soDef.DeploymentCategory = category;
				soDef.UseDeploymentCategory = true;
			}
			else
			{
				soDef.UseDeploymentCategory = false;
			}
		}

		/// <summary>
		/// Every definition except the root keeps its own server category when it has one with a
		/// non-empty path. Otherwise it takes the root's path.
		/// </summary>
		private void UpdateAssociationsCategory(SmartObjectDefinitionCollection smartObjectDefinitionCollection, Guid guid, string currentCatPath)
		{
			for (int i = 0; i < smartObjectDefinitionCollection.Count; i++)
			{
				if (smartObjectDefinitionCollection[i].Guid.Equals(guid))
				{
					continue;
				}

				CategoryHelper helper = new CategoryHelper(this._managementServer.Connection);
				int id = helper.GetObjectCategoryId(smartObjectDefinitionCollection[i].Guid);
				CategoryHelper.Category category = helper.GetCategory(id);

				// The ID -1 means the object has no category on the server.
				if (id != -1 && category != null && category.Path != "")
				{
					this.SetDeploymentCategory(smartObjectDefinitionCollection[i], category.Path);
				}
				else
				{
					this.SetDeploymentCategory(smartObjectDefinitionCollection[i], currentCatPath);
				}
			}
		}
	}
}
