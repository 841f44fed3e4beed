/*
 * Builds SmartObject definitions from designer XML and publishes them through the shared
 * _managementServer connection. CreateCompositeSO and CreateSimpleSO both follow the same path.
 * They parse the XML and pass properties through an extend object taken from a service instance
 * (CreateCompositeSO only for properties flagged Smartbox). They then add properties and methods,
 * set the deployment category, attach added associations and publish everything as one batch,
 * returning "guid@categoryId". CloneSmartObject reloads an existing definition, renames it, forces
 * its types to Base and publishes it under a chosen category. The SetDeploymentCategory overloads
 * and UpdateAssociationsCategory decide which category each definition in a batch is published
 * under.
 */
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.EnvironmentSettings.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Theming;
using SourceCode.Forms.Controls.Web;
using SourceCode.Framework;
using SourceCode.WebDesigner.Management;
using SourceCode.Environment.Management;
using SourceCode.EnvironmentLibrary.Management;

namespace SourceCode.Forms.AppFramework
{
  public partial class SmartObjectDesigner : IDisposable
  {
    #region internal methods
    /// <summary>
    /// Properties flagged Smartbox 'true' are built as an extend object and turned into the base
    /// definition. Properties flagged 'false' are added as plain smart properties. Service methods
    /// the input XML does not mention are removed and the rest are renamed. Input methods are then
    /// added or updated, and the default list, category and associations are applied before the
    /// single publish call. The service instance GUID argument is only read when at least one
    /// Smartbox property exists.
    /// </summary>
    internal string CreateCompositeSO(string soXml, string defaultServiceInstanceGuid = null)
    {
      //Instanciate the sodefintion obj
      SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef = new SourceCode.SmartObjects.Authoring.SmartObjectDefinition();
      // The mode is set first here, while CreateSimpleSO sets its mode only after all properties
      // exist.
      soDef.Mode = SourceCode.SmartObjects.Authoring.SmartObjectDefinitionMode.Composite;


      //Properties
      XmlDocument xXML = new XmlDocument();
      xXML.PreserveWhitespace = false;
      XmlHelper.LoadXmlDocument(xXML, soXml);
      // Dispname must contain text: an empty element has no FirstChild, so reading Value would
      // throw.
      string so_dispName = xXML.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;
      // The name is checked before any server call is made for this object.
      ValidateName(so_dispName, GetErrorMessage);

      XmlNode descNode = xXML.SelectSingleNode("SmartObject/Desc");
      // An empty Desc element gives an empty description instead of failing.
      string so_desc = descNode.FirstChild != null ? descNode.FirstChild.Value : "";

      XPathNavigator nav = xXML.DocumentElement.CreateNavigator();
      // The path is relative to the SmartObject root and compares the Smartbox element text to the
      // exact string 'true'.
      XPathNodeIterator sbox = nav.Select("Props/Prop[Smartbox = 'true']");
      bool useSB = false;
      if (sbox.Count > 0)//this so uses a service object
      {
        useSB = true;
        //Check if default service instance guid is null, if so use web config
        if (string.IsNullOrEmpty(defaultServiceInstanceGuid))
        {
          // The fallback is used only for a null or empty argument; new Guid below throws if the
          // setting is not a GUID string.
          defaultServiceInstanceGuid = ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"];
        }

        // The "Default" create extender of this service instance becomes the object whose
        // properties are passed to soDef.Create later.
        ExtendObject extendObject = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(defaultServiceInstanceGuid))).GetCreateExtender("Default");
        // The system name is derived from the display name and made unique, so two objects with
        // the same display name get distinct system names.
        extendObject.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(so_dispName);
        extendObject.Metadata.DisplayName = so_dispName;
        extendObject.Metadata.Description = so_desc;

        foreach (XPathNavigator xProp in sbox)
        {
          ExtendObjectProperty eo_Property = new ExtendObjectProperty();

          eo_Property.Name = xProp.GetAttribute("name", "");
          eo_Property.Metadata.DisplayName = xProp.SelectSingleNode("Dispname").Value;
          eo_Property.Metadata.Description = xProp.SelectSingleNode("Desc").Value;
          //worked out a faster way of building and setting this as a string then parsing it ONCE as opposed to parsing it 3 times
          SourceCode.SmartObjects.Authoring.PropertyDefinitionType dataType = new SourceCode.SmartObjects.Authoring.PropertyDefinitionType();
          // The type text is trimmed, lowercased and stripped of slashes, then parsed ignoring
          // case; for example " Yes/No " becomes "yesno" and matches a member named YesNo.
          // Enum.Parse throws when no member matches.
          dataType = (SourceCode.SmartObjects.Authoring.PropertyDefinitionType)Enum.Parse(dataType.GetType(), xProp.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);

          eo_Property.Type = dataType;
          //Key logic
          if (string.Compare(xProp.SelectSingleNode("Key").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
          {
            //Check for network id datatype
            if (eo_Property.Type.Equals(SourceCode.SmartObjects.Authoring.PropertyDefinitionType.NetworkId))
            {
              // A key of type NetworkId becomes a primary key; every other key type becomes
              // Autoincrement.
              eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.PrimaryKey;
            }
            else
            {
              eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.Autoincrement;
            }
          }
          else
          {
            // Non-key properties are Generic, and only these get the unique flag in this loop.
            eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.Generic;
            //Unique logic
            if (string.Compare(xProp.SelectSingleNode("Unique").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
            {
              eo_Property.Metadata.AddServiceElement("unique", "true");
            }
          }
          //Add the new extend object property
          extendObject.Properties.Add(eo_Property);
        }
        // Creating from the extend object fills soDef.Properties, soDef.ExtendingObject and
        // soDef.Methods, which the later loops index by name.
        soDef.Create(extendObject, SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Base);
      }
      else
      {
        // With no Smartbox properties there is no extend object, so name and metadata go straight
        // on the definition.
        soDef.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(so_dispName);
        soDef.Metadata.DisplayName = so_dispName;
        soDef.Metadata.Description = so_desc;
      }

      // Business Type Properties
      XPathNodeIterator props = nav.Select("Props/Prop[Smartbox = 'false']");
      // Each of these properties is filled from its XML node by SetPropertiesDetails and added to
      // the definition.
      if (props.Count > 0)
      {
        foreach (XPathNavigator xProp in props)
        {
          SourceCode.SmartObjects.Authoring.SmartPropertyDefinition propDef = new SourceCode.SmartObjects.Authoring.SmartPropertyDefinition();
          propDef.Name = xProp.GetAttribute("name", "");

          SetPropertiesDetails(propDef, xProp);
          soDef.Properties.Add(propDef);
        }
      }

      //Update required and Unique. Service Properties
      foreach (XPathNavigator xProp in nav.Select("Props/Prop[Smartbox = 'true']"))
      {
        //set required at the smartobject property level (not part of extend process)
        if (xProp.SelectSingleNode("Required").Value == "true")
        {
          string prop_SystemName = xProp.GetAttribute("name", "");
          // The indexer needs the property to exist, which holds because soDef.Create added every
          // Smartbox property. Required is compared case-sensitively, unlike Unique below, which
          // is lowercased first.
          soDef.Properties[prop_SystemName].UserRequired = true;
        }

        //set unique at the extend propert level 
        if (xProp.SelectSingleNode("Unique").Value.ToLower() == "true")
        {
          string prop_SystemName = xProp.GetAttribute("name", "");
          // Unique is stored as a service element on the extend property, not on the smart
          // property.
          soDef.ExtendingObject.Properties[prop_SystemName].Metadata.AddServiceElement("unique", "true");
        }

        // Extra service settings from the XML node are applied to the matching extend property.
        SetSmartBoxServiceProperties(xProp, soDef.ExtendingObject.Properties[xProp.GetAttribute("name", "")]);
      }


      if (useSB)
      {
        // These are the method service calls in the input that target 'defaultSbObject', the
        // object that generated methods are matched against.
        XmlNodeList srvProps = xXML.SelectNodes("/SmartObject/Methods/Method/Svcs/Svc[SvcObj = 'defaultSbObject']");

        //first we need to fix the display names in the add methods since the indexOf fires them up by name and the name propertty copies from the input xml
        for (int i = soDef.Methods.Count - 1; i >= 0; i--)
        {
          //Get the service method name, since that is the only form we can compare on
          string sm = soDef.Methods[i].ExecutionBlocks[0].ServiceInstance.ServiceObjects[0].Methods[0].Name;
          int _smi = -1;
          //search the input XML for that method
          for (int ii = 0; ii < srvProps.Count; ii++)
          {
            // The trimmed SvcMethod text must equal the service method name exactly; the first
            // match wins.
            if (srvProps[ii].SelectSingleNode("SvcMethod").InnerXml.Trim() == sm)
            {
              _smi = ii;//if we find it store it off for later
              break;
            }
          }
          if (_smi > -1)//we found a match the display name is what we want
          {
            // "../../Dispname" climbs from Svc through Svcs to the Method element and takes that
            // method's display name.
            string dName = srvProps[_smi].SelectSingleNode("../../Dispname").FirstChild.Value;
            soDef.Methods[i].Metadata.DisplayName = dName;
          }
          else
          {
            // Generated methods with no counterpart in the input are dropped from the definition.
            soDef.Methods.RemoveAt(i);//no method found so out with the service method
          }
        }
      }
      //Process and update methods
      foreach (XPathNavigator xMethod in nav.Select("Methods/Method"))
      {
        string method_name = xMethod.GetAttribute("name", "");
        SourceCode.SmartObjects.Authoring.SmartMethodDefinition smartMethodDef = null;
        // An input method absent from the definition is added before its name is set.
        // SetMethodDetails then receives both the navigator and the XmlNode for the same Method
        // element.
        if (soDef.Methods.ContainsName(method_name) == false)//This is a new child method so create a new smart method definition
        {
          smartMethodDef = new SourceCode.SmartObjects.Authoring.SmartMethodDefinition();
          soDef.Methods.Add(smartMethodDef);
          smartMethodDef.Name = method_name;
          SetMethodDetails(smartMethodDef, xMethod, xXML.SelectSingleNode("SmartObject/Methods/Method[@name = " + XmlHelper.XPathParameterEncode(smartMethodDef.Name) + "]"));
        }
        else//in this case, we're dealing with the default service method, we dont want to create a new method, rather we want to update it
        {
            // A method already generated from the extend object keeps its definition. Its
            // parameters, service method mapping and service joins are updated in that order.
            XPathNavigator xParams = xMethod.SelectSingleNode("Params");
            XmlNode inputXmlNode = xXML.SelectSingleNode("SmartObject/Methods/Method[@name=" + XmlHelper.XPathParameterEncode(method_name) + "]/Params");            
            smartMethodDef = soDef.Methods[method_name];
            DoParameters(smartMethodDef, xParams, inputXmlNode);
            MapServiceMethod(smartMethodDef, xMethod);
			DoServiceJoins(smartMethodDef, xMethod);
        }
      }

      //Update DefaultList. 
      if (!string.IsNullOrEmpty(nav.SelectSingleNode("DefaultListMethod").InnerXml))
      {
        var methodName = nav.SelectSingleNode("DefaultListMethod").InnerXml;

        if (soDef.Methods.Contains(methodName))
        {
          soDef.Default.AddDefaultMethod(SourceCode.SmartObjects.Authoring.DefaultMethodType.List, soDef.Methods[methodName]);
        }
      }
      // The category must be set before ToPublishXml so that it is serialized with the definition.
      SetDeploymentCategory(soDef, nav);

      //Publish
      SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish soPublish = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();
      soPublish.SmartObjects.Add(soDef);
      // CreateAssociations can add further definitions to the batch; a count above one means
      // associated objects were added, and they are then given categories.
      CreateAssociations(soPublish, soDef, nav.Select("Assocs/Assoc[@status = 'added']"), defaultServiceInstanceGuid);
      if (soPublish.SmartObjects.Count > 1)
      {
          UpdateAssociationsCategory(soPublish.SmartObjects, soDef.Guid, soDef.DeploymentCategory);
      }

      // The whole batch, parent plus associated objects, is published in one call.
      var so_publish_error = _managementServer.PublishSmartObjects(soPublish.ToPublishXml());
      var soCategoryID = GetSOCategoryID(soDef.Guid);
      // The category ID is read only after publishing, and the result looks like
      // "<guid>@<categoryId>".
      return string.Format("{0}@{1}", soDef.Guid, soCategoryID);
    }

    /// <summary>
    /// Every property in the input is extended, always through the service instance named in the
    /// DefaultServiceInstanceGuid app setting. Methods come only from soDef.Create, because this
    /// method processes no method XML.
    /// </summary>
    internal string CreateSimpleSO(string soXml)
    {
      // Create the extend object
      ExtendObject eSO = ServiceInstance.Create(_managementServer.GetServiceInstanceForExtend(new Guid(ConfigurationManager.AppSettings["DefaultServiceInstanceGuid"]))).GetCreateExtender("Default");

      XmlDocument xXML = new XmlDocument { PreserveWhitespace = false };
      XmlHelper.LoadXmlDocument(xXML, soXml);
      string so_dispName = xXML.SelectSingleNode("SmartObject/Dispname").FirstChild.Value;
      ValidateName(so_dispName, GetErrorMessage);

      XmlNode descNode = xXML.SelectSingleNode("SmartObject/Desc");
      string so_desc = descNode.FirstChild != null ? descNode.FirstChild.Value : "";

      eSO.Name = CreateUniqueSmartObjectSystemNameFromDisplayName(so_dispName);
      eSO.Metadata.DisplayName = so_dispName;
      eSO.Metadata.Description = so_desc;

      XPathNavigator nav = xXML.DocumentElement.CreateNavigator();
      XPathNodeIterator props = nav.Select("Props/Prop");

      foreach (XPathNavigator xProp in props)
      {
        ExtendObjectProperty eo_Property = new ExtendObjectProperty();

        eo_Property.Name = xProp.GetAttribute("name", "");
        eo_Property.Metadata.DisplayName = xProp.SelectSingleNode("Dispname").Value;
        eo_Property.Metadata.Description = xProp.SelectSingleNode("Desc").Value;
        //worked out a faster way of building and setting this as a string then parsing it ONCE as opposed to parsing it 3 times
        SourceCode.SmartObjects.Authoring.PropertyDefinitionType dataType = new SourceCode.SmartObjects.Authoring.PropertyDefinitionType();
        dataType = (SourceCode.SmartObjects.Authoring.PropertyDefinitionType)Enum.Parse(dataType.GetType(), xProp.SelectSingleNode("Type").Value.Trim().ToLower().Replace("/", ""), true);
        eo_Property.Type = dataType;

        //Key logic
        if (string.Compare(xProp.SelectSingleNode("Key").InnerXml, "true", true, CultureInfo.InvariantCulture) == 0)
        {
          //Check for network id datatype
          if (eo_Property.Type.Equals(SourceCode.SmartObjects.Authoring.PropertyDefinitionType.NetworkId))
          {
            eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.PrimaryKey;
          }
          else
          {
            eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.Autoincrement;
          }
        }
        else
        {
          eo_Property.ExtendType = SourceCode.SmartObjects.Authoring.ExtendPropertyType.Generic;
        }

        //Add the new extend object property
        eSO.Properties.Add(eo_Property);
      }

      SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef = new SourceCode.SmartObjects.Authoring.SmartObjectDefinition();
      // Creating the definition from the extend object makes soDef.Properties and ExtendingObject
      // available to the loop below.
      soDef.Create(eSO, SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Base);

      //Update required and Unique propertys
      foreach (XPathNavigator xProp in nav.Select("Props/Prop"))
      {
        //set required at the smartobject property level (not part of extend process)
        if (xProp.SelectSingleNode("Required").Value == "true")
        {
          string prop_SystemName = xProp.GetAttribute("name", "");
          // Required is compared case-sensitively; the property exists because soDef.Create added
          // every input property.
          soDef.Properties[prop_SystemName].UserRequired = true;
        }

        //set unique at the extend propert level 
        if (xProp.SelectSingleNode("Unique").Value.ToLower() == "true")
        {
          string prop_SystemName = xProp.GetAttribute("name", "");
          // This is the only place unique is set for simple objects, since the first loop never
          // adds it.
          soDef.ExtendingObject.Properties[prop_SystemName].Metadata.AddServiceElement("unique", "true");
        }

        SetSmartBoxServiceProperties(xProp, soDef.ExtendingObject.Properties[xProp.GetAttribute("name", "")]);
      }

      //update the Mode after all the properties have been added
      soDef.Mode = SmartObjectDefinitionMode.Simple;

      // The category comes from the Category element, or else from the oldCategory attribute.
      SetDeploymentCategory(soDef, nav);

      //Publish
      SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish soPublish = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();
      soPublish.SmartObjects.Add(soDef);
      // No service instance GUID is passed here, unlike in CreateCompositeSO.
      CreateAssociations(soPublish, soDef, nav.Select("Assocs/Assoc[@status = 'added']"));
      if (soPublish.SmartObjects.Count > 1)
      {
          UpdateAssociationsCategory(soPublish.SmartObjects, soDef.Guid, soDef.DeploymentCategory);
      }
      
      var so_publish_error = _managementServer.PublishSmartObjects(soPublish.ToPublishXml());
      var soCategoryID = GetSOCategoryID(soDef.Guid);
      // The GUID and category ID are returned as "<guid>@<categoryId>".
      return string.Format("{0}@{1}", soDef.Guid, soCategoryID);
    }

    /// <summary>
    /// The existing definition XML is fetched, its system name and display name are replaced, and
    /// its types are reduced to Base. It is placed in the category with the given ID and published.
    /// The GUID of the published definition is returned.
    /// </summary>
    internal Guid CloneSmartObject(Guid SOID, string SOName, string SODesc, int CategoryID)
    {
      ValidateName(SOName, GetErrorMessage);

      // The definition is fetched as XML so that names can be changed before it is parsed into a
      // definition object.
      string so_metaData = _managementServer.GetSmartObjectDefinition(false, SOID);
      XmlDocument xxml = new XmlDocument();
      xxml.PreserveWhitespace = false;
      XmlHelper.LoadXmlDocument(xxml, so_metaData);

      // The root element's name attribute holds the system name, which gets a fresh unique value
      // based on the new display name.
      xxml.DocumentElement.SetAttribute("name", CreateUniqueSmartObjectSystemNameFromDisplayName(SOName));
      xxml.SelectSingleNode("smartobjectroot/metadata/display/displayname").InnerText = SOName;

      // A null description keeps the source object's text, while an empty string clears it.
      if (SODesc != null)
      {
        xxml.SelectSingleNode("smartobjectroot/metadata/display/description").InnerText = SODesc;
      }


      // The edited XML is parsed into a definition and then cloned through ICloneable; the clone
      // is the one that gets published.
      SourceCode.SmartObjects.Authoring.SmartObjectDefinition _SmartObjectDef = (SourceCode.SmartObjects.Authoring.SmartObjectDefinition)((ICloneable)SourceCode.SmartObjects.Authoring.SmartObjectDefinition.Create(xxml.OuterXml)).Clone();
      _SmartObjectDef.SetExtendObjectName();

      // The Link, Mediator and Muxer types are removed from the clone.
      if (_SmartObjectDef.Types.Contains(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Link))
      {
        _SmartObjectDef.Types.Remove(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Link);
      }

      if (_SmartObjectDef.Types.Contains(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Mediator))
      {
        _SmartObjectDef.Types.Remove(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Mediator);
      }

      if (_SmartObjectDef.Types.Contains(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Muxer))
      {
        _SmartObjectDef.Types.Remove(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionType.Muxer);
      }

      // OTB - all the SmartObjects created and described fall inside 
      //  the "Base" SOType.
      if (!_SmartObjectDef.Types.Contains(SmartObjectDefinitionType.Base))
      {
        // Base is added if it is missing, so the clone always ends with Base among its types.
        _SmartObjectDef.Types.Add(SmartObjectDefinitionType.Base);
      }

      CategoryHelper catHelper = new CategoryHelper(((BaseAPI)_managementServer).Connection);
      // GetCategory's result is dereferenced without a check, so CategoryID must name an existing
      // category.
      var category = catHelper.GetCategory(CategoryID);
      SetDeploymentCategory(_SmartObjectDef, category.Path);

      //Publish
      SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish soPublish = new SourceCode.SmartObjects.Authoring.SmartObjectDefinitionsPublish();
      soPublish.SmartObjects.Add(_SmartObjectDef);
      
      var so_publish_error = _managementServer.PublishSmartObjects(soPublish.ToPublishXml());

      return _SmartObjectDef.Guid;
    }

    /// <summary>
    /// The Category child element wins over the root's oldCategory attribute. GetAttribute returns
    /// an empty string when the attribute is absent, which turns the deployment category off.
    /// </summary>
    private void SetDeploymentCategory(SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef, XPathNavigator xnav)
    {
      ThrowHelper.CheckNull(nameof(soDef), soDef);
      ThrowHelper.CheckNull(nameof(xnav), xnav);

      string category = string.Empty;
      if (xnav.SelectSingleNode("Category") != null)
      {
        // The text is HTML-decoded, so an entity such as &amp; in the category path becomes &.
        category = System.Web.HttpUtility.HtmlDecode(xnav.SelectSingleNode("Category").Value);
      }
      else
      {
        category = xnav.GetAttribute("oldCategory", "");
      }
      SetDeploymentCategory(soDef, category);
    }

    /// <summary>
    /// A null or empty category only clears UseDeploymentCategory and leaves DeploymentCategory as
    /// it was.
    /// </summary>
    private void SetDeploymentCategory(SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef, string category)
    {
      ThrowHelper.CheckNull(nameof(soDef), soDef);

      if (!String.IsNullOrEmpty(category))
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
    /// Goes through the SODefCollection to update the associated SO's Category to the current Parent SO Category. 
    /// </summary>
    /// <param name="smartObjectDefinitionCollection">The collection of all the SO's that are being published.</param>
    /// <param name="guid">GUID of the Parent SO</param>
    /// <param name="currentCatPath">Current SmartObject Category.</param>
    private void UpdateAssociationsCategory(SourceCode.SmartObjects.Authoring.SmartObjectDefinitionCollection smartObjectDefinitionCollection, Guid guid, string currentCatPath)
    {
        // Every definition except the parent, matched by GUID, is visited; a new CategoryHelper is
        // created for each one.
        for (int soIndex = 0; soIndex < smartObjectDefinitionCollection.Count; soIndex++)
        {

            if (!smartObjectDefinitionCollection[soIndex].Guid.Equals(guid))
            {
                CategoryHelper catHelper = new CategoryHelper(((BaseAPI)_managementServer).Connection);
                var catId = catHelper.GetObjectCategoryId(smartObjectDefinitionCollection[soIndex].Guid);
                var category =  catHelper.GetCategory(catId);
                
                // An associated object found in a category with a non-empty path keeps it; one
                // whose lookup returns -1, null or an empty path gets the parent's category. For
                // example, an object in category 7 with path "A\B" stays in "A\B".
                if(catId != -1 && category != null && category.Path != "")
                {
                    SetDeploymentCategory(smartObjectDefinitionCollection[soIndex], category.Path);
                }
                else
                {
                    SetDeploymentCategory(smartObjectDefinitionCollection[soIndex], currentCatPath);
                }
            }
        }
    }
    #endregion
  }
}
