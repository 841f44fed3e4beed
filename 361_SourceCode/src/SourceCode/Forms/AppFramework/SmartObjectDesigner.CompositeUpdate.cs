using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Framework.Utilities;
using SourceCode.Security.Cryptography;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Forms.AppFramework
{
  /// <summary>
  /// A class used to design SmartObjects
  /// </summary>
  public partial class SmartObjectDesigner : IDisposable
  {
    #region Private Methods

    private void UpdateCompositeProperties(XmlDocument xdoc, XPathNavigator xnav, SmartObjects.Authoring.SmartObjectDefinition soDef)
    {
      #region Delete Properties

      ///Delete properties that were deleted in designer

      XmlNodeList docProperties = xdoc.SelectNodes(@"SmartObject/Props/Prop[@status != 'added' and @status != 'deleted']");
      // The index only advances when the property is kept, because removing item i moves the next
      // property into slot i.
      for (int i = 0; i < soDef.Properties.Count;)
      {
        string propName = soDef.Properties[i].Name;
        bool found = false;
        for (int j = 0; j < docProperties.Count; j++)
        {
          // Names are compared case-sensitively. Document properties marked 'added' or 'deleted' are
          // excluded, so a definition property matched only by such an entry counts as not found and
          // is removed.
          if (docProperties.Item(j).Attributes["name"].Value == propName)
          {
            found = true;
            break;
          }
        }

        if (!found)
        {
          ///remove any method inputs and outputs containing this property.
          DeleteFromSO(propName, soDef);

          // Mappings that use the property are cleared in every method before the property itself
          // is removed.
          soDef.Properties.Remove(soDef.Properties[i]);
          ///remove from the extending object as well
          if (soDef.ExtendingObject != null)
          {
            if (soDef.ExtendingObject.Properties.ContainsName(propName))
              soDef.ExtendingObject.Properties.Remove(soDef.ExtendingObject.Properties[propName]);
          }
        }
        else
          i++;
      }

      #endregion

      #region Change Properties

      foreach (XPathNavigator propNav in xnav.Select(@"SmartObject/Props/Prop[@status = 'edited']"))
      {
        SmartObjects.Authoring.SmartPropertyDefinition property;
        property = soDef.Properties[propNav.GetAttribute("name", "")];
        //SetPropertiesDetails sets all the details on the SOProperty
        this.SetPropertiesDetails(property, propNav);
        bool smartboxType = false; // To check if the property is smartbox type 
        // Any casing of "true" selects smartbox. Any other text, including empty, means a normal
        // property. Every Prop element needs a Smartbox child, or this throws.
        if (String.Compare(propNav.SelectSingleNode(@"Smartbox").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
        {
          smartboxType = true;
        }
        // To check if the extended object properties contain current property or not
        bool smartBoxProperty = false;
        if (soDef.ExtendingObject != null)
        {
          // The extending object's current contents show the property's old kind. This is compared
          // with the kind chosen in the designer. When both agree, nothing is added or removed.
          if (soDef.ExtendingObject.Properties.ContainsName(property.Name))
          {
            smartBoxProperty = true;
          }
        }
        // Condition to add/remove smartbox services to/from composite property depending on the type chosen in designer.
        // Remove When the property was smartbox type and
        // now it is being changed to a normal property so remove the smartbox services from composite from here
        if (smartBoxProperty && !smartboxType)
        {
          // remove methods
          DeleteFromSmartBoxMethods(property.Name, soDef);

          // Remove the smartbox service in extended object corresponding to the properties of the BMO
          soDef.ExtendingObject.Properties.Remove(soDef.ExtendingObject.Properties[property.Name]);
        }
        // Add When the property was normal type and 
        // Now it is being changed to a smartbox type so add the smartbox services to composite properties from here.
        else if (!smartBoxProperty && smartboxType)
        {
          soDef.AddSmartObjectProperties(new SmartObjects.Authoring.SmartPropertyDefinition[] { property });
        }
      }

      ///if extended object is not null set the extend object service name
      if (soDef.ExtendingObject != null)
        soDef.SetExtendObjectName();


      //To add new properties of the designer to the composite service
      foreach (XPathNavigator propNav in xnav.Select(@"SmartObject/Props/Prop[@status != 'deleted']"))
      {
        if (String.Compare(propNav.SelectSingleNode(@"Smartbox").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
        {
          // Properties in the document that are not in the definition are skipped.
          if (soDef.Properties.Contains(propNav.GetAttribute("name", "")))
          {
            SmartObjects.Authoring.SmartPropertyDefinition sp = soDef.Properties[propNav.GetAttribute("name", "")];
            if (String.Compare(propNav.SelectSingleNode(@"Unique").InnerXml, "true", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
              // The extending object must already hold a property of this name. For edited
              // properties the loop above ensures this.
              soDef.ExtendingObject.Properties[sp.Name].Metadata.AddServiceElement("unique", "true");
            }
            else
            {
              soDef.ExtendingObject.Properties[sp.Name].Metadata.AddServiceElement("unique", "false");
            }
            // Properties within the smartbox service i.e. type-name etc. are set.
            SetSmartBoxServiceProperties(propNav, soDef.ExtendingObject.Properties[sp.Name], sp);
          }
        }
        else if (soDef.Properties.Contains(propNav.GetAttribute("name", "")))
        {
          SmartObjects.Authoring.SmartPropertyDefinition propertyDef = soDef.Properties[propNav.GetAttribute("name", "")];
          // Only language and user role filter properties need extra service settings.
          if (propertyDef.Type == SmartObjects.Authoring.PropertyDefinitionType.LanguageFilter || propertyDef.Type == SmartObjects.Authoring.PropertyDefinitionType.UserRoleFilter)
          {
            SetLanguageFilterServiceProperty(propNav, propertyDef);
          }
        }
      }

      #endregion
    }

    /// <summary>
    /// With no preserved methods, every edited method gets usePage true and added methods never
    /// reuse preserved joins.
    /// </summary>
    private void UpdateCompositeMethods(XmlDocument xdoc, XPathNavigator xnav, SmartObjects.Authoring.SmartObjectDefinition soDef)
    {
      UpdateCompositeMethods(xdoc, xnav, soDef, null);
    }

    private void UpdateCompositeMethods(XmlDocument xdoc, XPathNavigator xnav, SmartObjects.Authoring.SmartObjectDefinition soDef, List<SmartObjects.Authoring.SmartMethodDefinition> preservedMethods)
    {
      #region Change Methods

      foreach (XPathNavigator methodNav in xnav.Select(@"SmartObject/Methods/Method[@status = 'edited']"))
      {
        XPathNavigator hasDirtyJoins = methodNav.SelectSingleNode("SvcLinks[@status = 'edited']");

        var method = soDef.Methods[methodNav.GetAttribute("name", "")];
        // usePage is false only when preserved methods exist and the method's service links were
        // not edited.
        var usePage = preservedMethods == null || hasDirtyJoins != null;

        SetMethodDetails(method, methodNav, xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + Forms.Utilities.XmlHelper.XPathParameterEncode(method.Name) + "]"), usePage);
      }

      #endregion

      #region Add Methods

      ///if added, need to do added methods here
      foreach (XPathNavigator methodNav in xnav.Select(@"SmartObject/Methods/Method[@status = 'added']"))
      {
        SmartObjects.Authoring.SmartMethodDefinition method;
        string methodName = methodNav.GetAttribute("name", "");
        // A method marked 'added' whose name already exists is updated in place: parameters,
        // service mapping and joins are refreshed, and no second method is created.
        if (!soDef.Methods.ContainsName(methodName))
        {
          method = new SmartObjects.Authoring.SmartMethodDefinition();
          soDef.Methods.Add(method);
          method.Name = methodName;

          if (preservedMethods != null)
          {
            var type = SmartObjects.Authoring.MethodDefinitionType.Unknown;
            // The Unknown value only supplies the enum type. Parsing ignores case after trimming
            // and throws when the text is not a member name.
            type = (SmartObjects.Authoring.MethodDefinitionType)Enum.Parse(type.GetType(), methodNav.SelectSingleNode(@"Type").Value.Trim(), true);

            var singleMethod = preservedMethods.FirstOrDefault(x =>
            {
              // The name match is case-sensitive and needs the same type and existing join
              // details.
              return x.Name.Equals(method.Name) && x.Type == type && x.JoinDetails != null;
            });

            var hasDirtyJoins = methodNav.SelectSingleNode("SvcLinks[@status = 'edited']");
            // Preserved joins are reused only when the designer did not edit the service links.
            if (singleMethod != null && hasDirtyJoins == null)
              SetMethodDetails(method, methodNav, xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + Forms.Utilities.XmlHelper.XPathParameterEncode(method.Name) + "]"), singleMethod);
            else
              SetMethodDetails(method, methodNav, xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + Forms.Utilities.XmlHelper.XPathParameterEncode(method.Name) + "]"));
          }
          else
            SetMethodDetails(method, methodNav, xdoc.SelectSingleNode("SmartObject/Methods/Method[@name = " + Forms.Utilities.XmlHelper.XPathParameterEncode(method.Name) + "]"));
        }
        else
        {
          method = soDef.Methods[methodName];
          //figure out parameter changes
          DoParameters(method, methodNav.SelectSingleNode("Params"), xdoc.SelectSingleNode("SmartObject/Methods/Method[@name=" + Forms.Utilities.XmlHelper.XPathParameterEncode(methodName) + "]/Params"));

          //Map the method for the service, since this is an update we need to map the method again as the join links might have been updated
          MapServiceMethod(method, methodNav);

          //Do the joins here
          DoServiceJoins(method, methodNav);
        }
      }

      #endregion

      #region Default Methods

      //run this after the method editing has been done.
      if (!string.IsNullOrEmpty(xnav.SelectSingleNode("SmartObject/DefaultListMethod").InnerXml))
      {
        // Runs after the add and edit steps, so a method added in this pass can become the default
        // list method. A name not in the definition leaves the default unchanged.
        string defaultList = xnav.SelectSingleNode("SmartObject/DefaultListMethod").InnerXml;
        if (soDef.Methods.Contains(defaultList))
        {
          soDef.Default.AddDefaultMethod(SmartObjects.Authoring.DefaultMethodType.List, soDef.Methods[defaultList]);
        }
      }
      #endregion
    }

    private void PreserveJoinDetails(SmartObjects.Authoring.SmartMethodDefinition method, SmartObjects.Authoring.SmartMethodDefinition preservedMethod)
    {
      // Names match case-insensitively here, unlike the preserved-method lookup in
      // UpdateCompositeMethods.
      if (preservedMethod == null || method == null || !method.Name.Equals(preservedMethod.Name, StringComparison.InvariantCultureIgnoreCase) || method.JoinDetails == null || preservedMethod?.JoinDetails?.ServiceJoins == null)
        return;

      //extract joins
      var from = method.JoinDetails;

      foreach (SmartObjects.Authoring.ServiceJoin link in preservedMethod.JoinDetails.ServiceJoins)
      {
        // This sits inside the loop, so when the preserved method has no joins, From is not
        // copied.
        if (preservedMethod.JoinDetails.From != null)
          from.From = preservedMethod.JoinDetails.From;

        // Each join is rebuilt as a new ServiceJoin with its conditions re-added, so the method
        // does not hold the preserved method's join objects. Joins are appended to the ones
        // already present.
        SmartObjects.Authoring.ServiceJoin tmpl = new SmartObjects.Authoring.ServiceJoin();
        tmpl.From = link.From;
        tmpl.To = link.To;
        tmpl.FromResultName = link.FromResultName;
        tmpl.ToResultName = link.ToResultName;
        tmpl.JoinScope = link.JoinScope;
        tmpl.JoinType = link.JoinType;

        foreach (SmartObjects.Authoring.ServiceJoinCondition tmpCon in link.Conditions)
          tmpl.AddCondition(tmpCon.Name, tmpCon.To, tmpCon.From);

        from.ServiceJoins.Add(tmpl);
      }
    }

    private void DeleteFromSO(string propertyName, SourceCode.SmartObjects.Authoring.SmartObjectDefinition soDef)
    {
      foreach (SmartObjects.Authoring.SmartMethodDefinition method in soDef.Methods)
        foreach (SmartObjects.Authoring.ExecutionBlock execute in method.ExecutionBlocks)
        {
          // Only the first service object and its first method are examined, so each execution
          // block must have at least one of each. The loop runs backwards over the properties.
          for (int i = execute.ServiceInstance.ServiceObjects[0].Properties.Count - 1; i >= 0; i--)
          {
            //either the output property maps to the property being deleted directly
            if (execute.ServiceInstance.ServiceObjects[0].Properties[i].Map != null &&
                execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name != null &&
                execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.MappingType == SmartObjects.Authoring.PropertyMappingType.Composite &&
                propertyName == execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.Name)
            {
              // Both the property's own map and the block's mapping for this name are cleared.
              execute.ServiceInstance.ServiceObjects[0].Properties[i].ClearMapping();
              execute.ClearPropertyMapping(propertyName);
            }
            //or its a child of a xml structure
            else if (execute.ServiceInstance.ServiceObjects[0].Properties[i].Map != null &&
                execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty != null)
            {
              for (int j = 0; j < execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings.Count; j++)
              {
                if (execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].MappingType == SmartObjects.Authoring.PropertyMappingType.Composite &&
                    execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.Mappings[j].Name == propertyName)
                {
                  // Only the first matching child mapping is looked for, then the search stops.
                  execute.ServiceInstance.ServiceObjects[0].Properties[i].Map.XmlServiceObjectProperty.ClearMapping(propertyName);
                  break;
                }
              }
            }
          }
          // The same clearing is done for input parameters mapped directly to the property.
          for (int i = execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters.Count - 1; i >= 0; i--)
          {
            //either the input parameter maps to the property being deleted directly
            if (execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map != null &&
                execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name != null &&
                execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.MappingType == SmartObjects.Authoring.PropertyMappingType.Composite &&
                propertyName == execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].Map.Name)
            {
              execute.ServiceInstance.ServiceObjects[0].Methods[0].Parameters[i].ClearMapping();
              execute.ClearParameterMapping(propertyName);
            }
          }
        }
    }

    #endregion
  }
}
