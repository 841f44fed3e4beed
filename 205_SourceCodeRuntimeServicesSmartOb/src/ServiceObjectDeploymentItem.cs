/*
 * Publishes service objects as deployment items. It finds them, turns the server's XML for a
 * service object into a ComplexType model, and deploys an edited model back through ServerLayer.
 * Find and GetItem both treat the ObjectName of a TypeRef namespace as the service instance name,
 * and GetItem passes the fetched XML to GetComplexItem. That method adds properties, methods,
 * references and a hashed definition file according to the GetOptionFlags requested. When the
 * service instance's base type matches Resources.SharePointServiceType, it also records references
 * to the site, list, fields and lookup lists. DeployItem later reads those references, with the
 * model's change records, rewrites the matching keys in the XML and its parsed ServiceObject, and
 * sends both to ServerLayer.DeployServiceObject.
 */
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Data;
using SourceCode.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Runtime.Services.SmartObjects
{
  /// <summary>
  /// Deployment handler for service objects. It turns server XML into ComplexType models for
  /// packaging and writes packaged definitions back to a service instance on deploy.
  /// </summary>
  internal class ServiceObjectDeploymentItem : DeploymentItemBase
  {
    /// <summary>
    /// Registers the item under DeploymentItemType.ServiceObject, so the base class routes service
    /// object requests to this handler.
    /// </summary>
    public ServiceObjectDeploymentItem(RuntimeService runtimeService) : base(runtimeService, DeploymentItemType.ServiceObject) { }

    /// <summary>
    /// Iterator: ServerLayer is not called until the caller enumerates the result. Each match
    /// becomes a TypeRef whose namespace is rebuilt from the object's own ServiceInstanceName and
    /// whose base type is ServiceObject in urn:SourceCode/SmartObjects, the same base type
    /// GetComplexItem gives its ComplexType.
    /// </summary>
    public override IEnumerable<TypeRef> Find(TypeRef typeRef)
    {
      string name = typeRef.Name;
      // The ObjectName part of the namespace is read as the service instance name that narrows the
      // search. The results get their namespaces the other way round, through
      // Namespaces.GetServiceObjectNamespace.
      string serviceInstanceName = FormalNamespace.Parse(typeRef.Namespace).ObjectName;
      IEnumerable<IServiceObject> serviceObjects = ServerLayer.FindServiceObjects(name, serviceInstanceName);

      foreach (IServiceObject serviceObject in serviceObjects)
      {
        yield return new TypeRef(serviceObject.Name, Namespaces.GetServiceObjectNamespace(serviceObject.ServiceInstanceName), serviceObject.DisplayName, new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects"));
      }
    }

    /// <summary>
    /// getOptions.Item must be a TypeRef; any other item type makes the cast throw
    /// InvalidCastException. The result is null when the server returns no XML or when the XML does
    /// not yield a ServiceObject.
    /// </summary>
    public override ComplexType GetItem(GetItemOptions getOptions)
    {
      var typeRef = (TypeRef)getOptions.Item;
      string name = typeRef.Name;

      string serviceInstanceName = FormalNamespace.Parse(typeRef.Namespace).ObjectName;
      string serviceObjectXML = ServerLayer.GetServiceObject(name, serviceInstanceName);

      // Null or empty XML means the service object is not found on the server, so there is nothing
      // to model.
      if (string.IsNullOrEmpty(serviceObjectXML)) return null;
      return GetComplexItem(getOptions, serviceObjectXML, serviceInstanceName);
    }

    /// <summary>
    /// Builds the model in fixed stages: members, then methods, then references, then the
    /// definition file, then flags. Each stage runs only when its flag is in getOptions, so a
    /// caller asking for References alone gets the service instance reference but no properties.
    /// The enabled flag starts true and is cleared only inside the References stage. A request
    /// without References therefore always ends up marked Serializable.
    /// </summary>
    private ComplexType GetComplexItem(GetItemOptions getOptions, string serviceObjectXML, string serviceInstanceName)
    {
      bool enabled = true;
      ServiceObject serviceObject = ServiceObject.Create(serviceObjectXML);
      // ServiceObject.Create gave nothing usable, so the whole item is reported as not found
      // rather than half built.
      if (serviceObject == null) return null;

      // The namespace comes from the service instance name passed in, matching the namespaces Find
      // produces. The base type ServiceObject in urn:SourceCode/SmartObjects is shared with Find
      // results.
      var complexType = new ComplexType(serviceObject.Name, Namespaces.GetServiceObjectNamespace(serviceInstanceName), new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects"));
      complexType.DisplayName = serviceObject.DisplayName;

      // Every service object property becomes a read-write Property. Its namespace is this type's
      // namespace plus the service object name, so the properties stay scoped under the object.
      if (getOptions.Contains(GetOptionFlags.Members))
      {
        foreach (var serviceObjectProperty in serviceObject.Properties)
        {
          var property = new Property(serviceObjectProperty.Name, new FormalNamespace(complexType.Namespace, serviceObject.Name).ToString(), serviceObjectProperty.Type.GetReturnType(), AssignableModifiers.ReadWrite, null);
          complexType.Members.Add(property);
        }
      }

      // Each service method becomes a Method whose return type is a ComplexType obtained from the
      // method's type. That return type is filled with the method's return properties only when
      // Members is also requested.
      if (getOptions.Contains(GetOptionFlags.Methods))
      {
        foreach (var serviceObjectMethod in serviceObject.Methods)
        {
          // The return type is keyed by service object name and method name, which is what
          // GetServiceMethodReturnTypePropertyNamespace uses below to scope its properties.
          ComplexType returnType = serviceObjectMethod.Type.GetServiceObjectReturnType(serviceObject.Name, serviceObjectMethod.Name);
          if (getOptions.Contains(GetOptionFlags.Members))
          {
            foreach (var returnProperty in serviceObjectMethod.ReturnProperties)
            {
              var property = new Property(returnProperty.Name, Namespaces.GetServiceMethodReturnTypePropertyNamespace(serviceObject.Name, serviceObjectMethod.Name, returnType.Name), returnProperty.Type.GetReturnType(), AssignableModifiers.ReadWrite, null);
              returnType.Members.Add(property);
            }
          }
          // The return type is added as a member only if an equal one is not already present, so a
          // repeated return type is not added twice.
          if (complexType.Contains(returnType) == false)
          {
            complexType.Members.Add(returnType);
          }

          var method = new Method(serviceObjectMethod.Name, Namespaces.GetServiceMethodNamespace(serviceObject.Name), returnType);
          // Parameters live in a namespace of method namespace plus method name. Two methods with
          // same-named parameters therefore do not collide.
          string parametersNamespace = new FormalNamespace(method.Namespace, method.Name).ToString();
          foreach (var methodParameter in serviceObjectMethod.Parameters)
          {
            var parameter = new Parameter(methodParameter.Name, parametersNamespace, methodParameter.Type.GetReturnType(), null);
            method.Parameters.Add(parameter);
          }
          complexType.Members.Add(method);
        }
      }

      // References stage: it always ends by referencing the service instance. The list, field and
      // lookup references are added only for instances of the SharePoint service type that have a
      // site URL configured.
      if (getOptions.Contains(GetOptionFlags.References))
      {
        //Gets the Service Instance TypeRef from the references collection - it is already resolved
        var serviceInstanceTypeRef = RuntimeService.FindItems(QueryItemOptions.Create(new TypeRef(serviceInstanceName, "urn:SourceCode/SmartObjects/ServiceInstance"))).Result.FirstOrDefault() as TypeRef;

        // A service instance whose base type is listed in ExcludedServiceObjectTypes leaves the
        // item without the Serializable flag at the end of this method.
        if (ExcludedServiceObjectTypes.Contains(serviceInstanceTypeRef.BaseType.Name))
        {
          enabled = false;
        }

        //Checking if this is a SharePoint SO
        if (serviceInstanceTypeRef.BaseType.Name.Equals(Resources.SharePointServiceType, StringComparison.OrdinalIgnoreCase))
        {
          //Adding the site url reference to the SO
          var serviceInstanceSiteUrlPropertyRef = new PropertyRef(serviceInstanceTypeRef, Resources.ServiceInstanceSiteUrlProperty, Namespaces.GetServiceInstanceConfigurationNamespace(serviceInstanceName), new TypeRef(DataType.Text));
          // Reads the service instance's site URL configuration value through a PropertyRef on the
          // instance. When the value is absent, no list, field or lookup references are added, and
          // the service instance reference is still added.
          var serviceInstanceConfigItem = (TypedItemRefBase)RuntimeService.FindItems(QueryItemOptions.Create(serviceInstanceSiteUrlPropertyRef)).Result.FirstOrDefault();
          if (serviceInstanceConfigItem != null)
          {
            string serviceInstanceUri = new UriBuilder(serviceInstanceConfigItem.GetValueRefFromReference().Value.ToString()) { Path = string.Empty }.Uri.ToString().TrimEnd(new char[] { '/' });

            //Adding a reference to the sharepoint list if this is a sharepoint method
            if (serviceObject != null && serviceObject.Metadata.ServiceElements != null && serviceObject.Metadata.ServiceElements.Count > 0)
            {
              //Checking that the ServiceMethod is a SharePoint one
              if (serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointListNameProperty] != null)
              {
                //Getting the name of the list
                string serviceObjectListTitle = serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointListTitleProperty].Value;

                //Getting the site url of the list
                string serviceObjectListSiteUrlSetting = serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointSiteProperty].Value;
                // An empty site setting is taken as "/", so the namespaces and the site reference
                // below never get an empty segment.
                if (string.IsNullOrEmpty(serviceObjectListSiteUrlSetting))
                {
                  serviceObjectListSiteUrlSetting = "/";
                }

                //Building the basenamespace for List
                var listNamespaceSite = new FormalNamespace("urn:SourceCode/SharePoint/Items", serviceInstanceUri);
                // Namespaces nest as items root, then instance URI, then site setting, then list
                // title. Field references below live under the deepest one, and the site and list
                // references use the outer two.
                var listNamespaceSiteSite = new FormalNamespace(listNamespaceSite.ToString(), serviceObjectListSiteUrlSetting);
                var listNamespaceSiteSiteList = new FormalNamespace(listNamespaceSiteSite.ToString(), serviceObjectListTitle);

                //Reference SURL:List
                if (!string.IsNullOrEmpty(serviceInstanceUri) && !string.IsNullOrEmpty(serviceObjectListSiteUrlSetting) && !string.IsNullOrEmpty(serviceObjectListTitle))
                {
                  //Checking to see if the item already exists and adding the reference if not
                  var listTypeRef = new TypeRef(Resources.ListSettingName, listNamespaceSiteSiteList.ToString(), new TypeRef("ListSetting", "urn:SourceCode/SharePoint"));
                  // A list already known to the query context is referenced as resolved. Otherwise
                  // the bare TypeRef is referenced and logged as missing, so packaging can
                  // continue and the gap stays visible.
                  TypedItemRefBase existingList = RuntimeService.QueryContext.FindItems(QueryItemOptions.Create(listTypeRef)).Result.FirstOrDefault();
                  if (existingList != null)
                  {
                    complexType.AddReference(existingList);
                  }
                  else
                  {
                    complexType.AddReference(listTypeRef);
                    RuntimeService.Logger.LogMissingReference(nameof(ServiceObjectDeploymentItem) + "." + nameof(GetComplexItem) + "()", listTypeRef.MissingReferenceFriendlyName(), complexType.MissingReferenceFriendlyName());
                  }

                  //Adding reference to the url
                  var siteUrlRef = new TypeRef(serviceInstanceUri, "urn:SourceCode/SharePoint/Items", new TypeRef("Server", "urn:SourceCode/SharePoint"));
                  // The server and site references are public and not required, so a missing one
                  // does not block the item. The list reference below keeps its default scope and
                  // requirement.
                  siteUrlRef.Scope = MemberScope.Public;
                  siteUrlRef.Required = false;
                  complexType.AddReference(siteUrlRef);

                  //Adding reference to the site url
                  var siteRef = new TypeRef(serviceObjectListSiteUrlSetting, listNamespaceSite.ToString(), new TypeRef("Site", "urn:SourceCode/SharePoint"));
                  siteRef.Scope = MemberScope.Public;
                  siteRef.Required = false;
                  complexType.AddReference(siteRef);

                  //Adding reference to the list title
                  var listRef = new TypeRef(serviceObjectListTitle, listNamespaceSiteSite.ToString(), new TypeRef("List", "urn:SourceCode/SharePoint"));
                  // DeployItem later finds this reference by its List base type and uses it to
                  // locate the list in the target environment.
                  complexType.AddReference(listRef);

                  // Internal helper properties are not list fields, so they must not produce field
                  // references.
                  IEnumerable<string> hashsetExcludedProperties = GetExcludedProperties();

                  // Keeps only properties that map to real list fields. It drops names in the
                  // excluded set, the ID column and any property whose display name equals
                  // Resources.SharePointListItemID. The comparer passed to Contains makes the
                  // exclusion case-insensitive whatever comparer the set itself uses.
                  IEnumerable<ServiceObjectProperty> calculatedFieldProperties = serviceObject.Properties.Where(delegate (ServiceObjectProperty x)
                  {
                    return !hashsetExcludedProperties.Contains(x.Name, StringComparer.OrdinalIgnoreCase)
                    && !x.Name.Equals("ID", StringComparison.OrdinalIgnoreCase)
                    && !x.DisplayName.Equals(Resources.SharePointListItemID, StringComparison.OrdinalIgnoreCase);
                  });

                  // Holds the raw lookup list key value, a list of GUIDs separated by ';' that
                  // EnumerableGuidSplit splits in the second pass below.
                  string serviceObjectLookupList = string.Empty;
                  // Records lookup list values already resolved through a field's own metadata, so
                  // the second pass does not reference them again. Membership is by exact string,
                  // so the text must match character for character.
                  HashSet<string> serviceObjectLookupListsLookedFor = new HashSet<string>();
                  if (serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointLookupListNameProperty] != null)
                  {
                    serviceObjectLookupList = serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointLookupListNameProperty].Value;
                  }

                  //Adding references to all the "real" Fields (not lookup fields, etc)
                  foreach (ServiceObjectProperty property in calculatedFieldProperties)
                  {
                    //Finding the actual field reference in the SharePoint service
                    string fieldName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", property.Metadata.DisplayName, property.Name);
                    IEnumerable<TypedItemRefBase> csFields = RuntimeService.QueryContext.FindItems(QueryItemOptions.Create(new TypeRef(fieldName, listNamespaceSiteSiteList.ToString(), new TypeRef("Field", "urn:SourceCode/SharePoint")))).Result;

                    TypeRef csField = null;
                    if (csFields != null)
                    {
                      // The query result is filtered again by exact name, ignoring case, so a
                      // looser match returned by the query is not taken as this field.
                      csField = csFields.OfType<TypeRef>().Where(x => x.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    }

                    // A field the configuration no longer has is still referenced, through an
                    // unresolved TypeRef that is logged as missing. The property refs below then
                    // attach to it.
                    if (csField == null)
                    {
                      //The field does not exist in the configuration (anymore), adding as missing reference and logging      
                      csField = new TypeRef(fieldName, listNamespaceSiteSiteList.ToString(), new TypeRef("Field", "urn:SourceCode/SharePoint"));
                      RuntimeService.Logger.LogMissingReference(nameof(ServiceObjectDeploymentItem) + "." + nameof(GetComplexItem) + "()", csField.MissingReferenceFriendlyName(), complexType.MissingReferenceFriendlyName());
                    }

                    //Adding the int name
                    var internalNameFieldPropertyNamespace = new FormalNamespace(listNamespaceSiteSiteList.ToString(), csField.Name);
                    // Property refs for a field live in list namespace, then field name, then
                    // "Property". DeployItem only looks at their name and their Field base type,
                    // not at this namespace.
                    internalNameFieldPropertyNamespace = new FormalNamespace(internalNameFieldPropertyNamespace, "Property");
                    // Records the service object property name as the field's InternalName. On
                    // deploy, a change to this value renames the matching property nodes in the
                    // XML.
                    var internalNameCalculatedFieldPropertyRef = new PropertyRef(csField, "InternalName", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Text), new ValueRef(property.Name));
                    complexType.AddReference(internalNameCalculatedFieldPropertyRef);

                    // The ServiceElements indexer yields null for a missing key, so each optional
                    // metadata key is checked before its value is used. Empty values are skipped
                    // as well.
                    ServiceElementDefinition serviceElementPropertyName = property.Metadata.ServiceElements["entitypropertyname"];
                    if (serviceElementPropertyName != null)
                    {
                      //Adding the EntityPropertyName
                      string entityPropertyNameValue = serviceElementPropertyName.Value;
                      if (!string.IsNullOrEmpty(entityPropertyNameValue))
                      {
                        var entityPropertyCalculatedFieldPropertyRef = new PropertyRef(csField, "EntityPropertyName", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Text), new ValueRef(entityPropertyNameValue));
                        complexType.AddReference(entityPropertyCalculatedFieldPropertyRef);
                      }
                    }

                    // A lookup property carries the GUID of the list it looks up. The value is
                    // stored as text here and parsed as a Guid only when a LookupListSiteUrl is
                    // also present.
                    ServiceElementDefinition serviceElementLookList = property.Metadata.ServiceElements["lookuplist"];
                    if (serviceElementLookList != null)
                    {
                      //Adding the LookupList reference if this is a lookup property (only one lookup field per sharepoint List)
                      string lookupListValue = serviceElementLookList.Value;
                      if (!string.IsNullOrEmpty(lookupListValue))
                      {
                        var lookupListCalculatedFieldPropertyRef = new PropertyRef(csField, "LookupList", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Text), new ValueRef(lookupListValue));
                        complexType.AddReference(lookupListCalculatedFieldPropertyRef);
                      }

                      ServiceElementDefinition lookupListSiteUrlSetting = property.Metadata.ServiceElements["LookupListSiteUrl"];
                      if (lookupListSiteUrlSetting != null)
                      {
                        string lookupListSiteUrlSettingValue = lookupListSiteUrlSetting.Value;
                        // The list lookup by Id runs only when the property names a site for the
                        // lookup list and the service object itself declares lookup lists.
                        if (!string.IsNullOrEmpty(lookupListSiteUrlSettingValue) && !string.IsNullOrEmpty(serviceObjectLookupList))
                        {
                          // The namespace is built from the lookup list's own site setting under
                          // the instance URI, not from this service object's site.
                          var lookupListSite = new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", serviceInstanceUri).ToString(), lookupListSiteUrlSettingValue);
                          // Searches any list (name "*") under that site whose Id equals the
                          // lookup GUID. new Guid throws FormatException if the metadata value is
                          // not a GUID.
                          var listPropertyRef = new PropertyRef(new TypeRef("*", lookupListSite.ToString(), new TypeRef("List", "urn:SourceCode/SharePoint")), "Id", "*", new TypeRef(DataType.Guid), new ValueRef(new Guid(lookupListValue.ToString())));
                          var actualList = RuntimeService.QueryContext.FindItems(QueryItemOptions.Create(listPropertyRef)).Result.FirstOrDefault();
                          if (actualList != null)
                          {
                            complexType.AddReference(actualList);
                            // Marks this lookup value as handled so the second pass over
                            // serviceObjectLookupList skips it.
                            serviceObjectLookupListsLookedFor.Add(lookupListValue);
                          }
                          else
                          {
                            RuntimeService.Logger.LogMissingReference(nameof(ServiceObjectDeploymentItem) + "." + nameof(GetComplexItem) + "()", listPropertyRef.MissingReferenceFriendlyName(), complexType.MissingReferenceFriendlyName());
                          }
                        }
                      }
                    }

                    //Adding the LookupParentField
                    ServiceElementDefinition lookupParentField = property.Metadata.ServiceElements["lookupparentfield"];
                    if (lookupParentField != null)
                    {
                      string lookupParentFieldValue = lookupParentField.Value;
                      if (!string.IsNullOrEmpty(lookupParentFieldValue))
                      {
                        var lookupFieldCalculatedFieldPropertyRef = new PropertyRef(csField, "LookupParentField", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Text), new ValueRef(lookupParentFieldValue));
                        complexType.AddReference(lookupFieldCalculatedFieldPropertyRef);
                      }
                    }

                    //Adding the LookupField
                    ServiceElementDefinition lookupField = property.Metadata.ServiceElements["lookupfield"];
                    if (lookupField != null)
                    {
                      string lookupFieldValue = lookupField.Value;
                      if (!string.IsNullOrEmpty(lookupFieldValue))
                      {
                        var lookupFieldCalculatedFieldPropertyRef = new PropertyRef(csField, "LookupField", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Text), new ValueRef(lookupFieldValue));
                        complexType.AddReference(lookupFieldCalculatedFieldPropertyRef);
                      }
                    }

                    //Adding the TermStoreId
                    ServiceElementDefinition termStoreId = property.Metadata.ServiceElements["termstoreid"];
                    if (termStoreId != null)
                    {
                      string termStoreIdValue = termStoreId.Value;
                      if (!string.IsNullOrEmpty(termStoreIdValue))
                      {
                        // Term store and term set values may arrive wrapped in an object element.
                        // ParseFieldValueXml unwraps them first, and the result must parse as a
                        // Guid or FormatException is thrown.
                        Guid termStoreGuid = new Guid(ParseFieldValueXml(termStoreIdValue));
                        var termStoreIdPropertyRef = new PropertyRef(csField, "TermStoreId", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Guid), new ValueRef(termStoreGuid));
                        complexType.AddReference(termStoreIdPropertyRef);
                      }
                    }

                    //Adding the TermSetId
                    ServiceElementDefinition termSetId = property.Metadata.ServiceElements["termsetid"];
                    if (termSetId != null)
                    {
                      string termSetIdValue = termSetId.Value;
                      if (!string.IsNullOrEmpty(termSetIdValue))
                      {
                        Guid termSetGuid = new Guid(ParseFieldValueXml(termSetIdValue));
                        var termSetIdPropertyRef = new PropertyRef(csField, "TermSetId", internalNameFieldPropertyNamespace.ToString(), new TypeRef(DataType.Guid), new ValueRef(termSetGuid));
                        complexType.AddReference(termSetIdPropertyRef);
                      }
                    }
                  }

                  //Checking to see if there are any reference lists left after all the ones on existing fields are found - if so going to do some "guessing"
                  //This is for the lookup fields that have multiplereference specified but no field of it's own (might be connected to a managed property on search)
                  if (!string.IsNullOrEmpty(serviceObjectLookupList))
                  {
                    foreach (string lookupListGuidText in this.EnumerableGuidSplit(serviceObjectLookupList, ';'))
                    {
                      if (!serviceObjectLookupListsLookedFor.Contains(lookupListGuidText))
                      {
                        // Each split entry is parsed as a Guid and matched against the Id of any
                        // list under the site. A list that cannot be found is only logged, not
                        // referenced.
                        var listPropertyRef = new PropertyRef(new TypeRef("*", listNamespaceSiteSite.ToString(), new TypeRef("List", "urn:SourceCode/SharePoint")), "Id", "*", new TypeRef(DataType.Guid), new ValueRef(new Guid(lookupListGuidText)));
                        var actualList = RuntimeService.QueryContext.FindItems(QueryItemOptions.Create(listPropertyRef)).Result.FirstOrDefault();
                        if (actualList != null)
                        {
                          complexType.AddReference(actualList);
                        }
                        else
                        {
                          RuntimeService.Logger.LogMissingReference(nameof(ServiceObjectDeploymentItem) + "." + nameof(GetComplexItem) + "()", listPropertyRef.MissingReferenceFriendlyName(), complexType.MissingReferenceFriendlyName());
                        }
                      }
                    }
                  }

                  //Adding references to SmartObjects used to return Document Set Items
                  if (serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointDocumentSetServiceObjectReference] != null)
                  {
                    string docSetSOName = serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointDocumentSetServiceObjectReference].Value;
                    if (!string.IsNullOrEmpty(docSetSOName))
                    {
                      // The referenced name joins this item's namespace ObjectName and the
                      // metadata value with an underscore. For example, Inst and Docs give
                      // Inst_Docs.
                      var soReference = new TypeRef(string.Format("{0}_{1}", FormalNamespace.Parse(complexType.Namespace).ObjectName, docSetSOName), "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects"));
                      complexType.AddReference(soReference);
                    }
                  }
                }
              }
            }
          }

          // Runs only for instances of the SharePoint service type when References and Members are
          // both requested. It exposes the Type and DefaultContentTypeId metadata as read-only
          // Text properties that carry fixed values.
          if (getOptions.Contains(GetOptionFlags.Members))
          {
            if (serviceObject != null && serviceObject.Metadata.ServiceElements[Resources.Type] != null)
            {
              string value = serviceObject.Metadata.ServiceElements[Resources.Type].Value;
              Property typeProperty = new Property(Resources.SharePointTypeProperty, new FormalNamespace(complexType.Namespace, serviceObject.Name).ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(value), false);
              complexType.Members.Add(typeProperty);
            }

            if (serviceObject != null && serviceObject.Metadata.ServiceElements[Resources.DefaultContentTypeId] != null)
            {
              string value = serviceObject.Metadata.ServiceElements[Resources.DefaultContentTypeId].Value;
              Property typeProperty = new Property(Resources.SharePointDefaultContentTypeIdProperty, new FormalNamespace(complexType.Namespace, serviceObject.Name).ToString(), new TypeRef(DataType.Text), AssignableModifiers.ReadOnly, new ValueRef(value), false);
              complexType.Members.Add(typeProperty);
            }
          }
        }

        // Add reference to the Service Instance
        complexType.AddReference(serviceInstanceTypeRef);
      }

      // Hashes the definition XML into a FileItem under type namespace, type name, then
      // "FileDefinitions". The stream exists only for the hash and is disposed right after.
      if (getOptions.Contains(GetOptionFlags.Definition))
      {
        // Uses the same conversion as GetItemDefinition, so the hashed definition matches the one
        // served for packaging.
        using (Stream definitionStream = GetItemDefinitionFromXML(complexType.GetReference(), serviceObjectXML))
        {
          var fileDefinitionNamespace = new FormalNamespace(new FormalNamespace(complexType.Namespace, complexType.Name), "FileDefinitions");
          complexType.Definition = new FileItem(complexType.Name, fileDefinitionNamespace.ToString(), SHACalculator.ComputeSHA(definitionStream));
        }
      }

      // Items whose service instance type is excluded stay without the Serializable flag.
      if (enabled)
      {
        complexType.Flags = ComplexTypeFlags.Serializable;
      }

      return complexType;
    }

    /// <summary>
    /// Unwraps values stored as an object element with a type attribute and returns the element's
    /// text. Anything else comes back unchanged. For example, &lt;object
    /// type='t'&gt;abc&lt;/object&gt; gives abc, and a plain abc stays abc. Malformed XML that
    /// starts with the prefix makes XElement.Parse throw XmlException.
    /// </summary>
    private static string ParseFieldValueXml(string value)
    {
      // The prefix check must match "<object type=" exactly at the start, apart from case. Leading
      // whitespace or attributes in another order leave the value unchanged.
      if (value.StartsWith("<object type=", StringComparison.OrdinalIgnoreCase))
      {
        XElement el = XElement.Parse(value);
        if (el.Attribute("type") != null)
        {
          return el.Value;
        }
      }

      return value;
    }

    /// <summary>
    /// Splits on a single separator without trimming. Null yields nothing and an empty string
    /// yields one empty string. "a;b;" yields a and b, because a trailing separator leaves an empty
    /// buffer that is not yielded. "a;;b" yields a, an empty string and b.
    /// </summary>
    private IEnumerable<string> EnumerableGuidSplit(string value, char seperator)
    {
      if (value == null)
      {
        yield break;
      }
      if (value == string.Empty)
      {
        yield return string.Empty;
        yield break;
      }
      // The capacity is only a starting size hint and does not limit the length of an entry.
      var sb = new StringBuilder(value.Length / 8);
      for (int i = 0; i < value.Length; i++)
      {
        char c = value[i];
        if (c == seperator)
        {
          yield return sb.ToString();
          // Clears the buffer for the next entry after yielding the current one.
          sb.Remove(0, sb.Length);
        }
        else
        {
          sb.Append(c);
        }
      }
      if (sb.Length > 0)
      {
        yield return sb.ToString();
      }
    }

    /// <summary>
    /// Builds a new set on every call, with the default ordinal comparer. Callers needing
    /// case-insensitive matching must pass their own comparer, as the calculated field filter does.
    /// </summary>
    private static IEnumerable<string> GetExcludedProperties()
    {
      return new HashSet<string>()
      {
        "K2_Int_RowLimit",
        "K2_Int_Recursive",
        "K2_Int_SubSiteRelativeUrl",
        "K2_Int_NewName",
        "K2_Int_RecycleBinGuid",
        "K2_Int_DestinationSiteUrl",
        "K2_Int_DestinationListTitle",
        "K2_Int_DestinationLibraryTitle",
        "K2_Int_DestinationFolderPath",
        "K2_Int_SourceSiteUrl",
        "K2_Int_SourceListTitle",
        "K2_Int_SourceLibraryTitle",
        "K2_Int_SourceFolderPath",
        "K2_Int_FileLocation",
        "RetainCheckout",
        "K2_Int_OverwriteOrUpdateVersion",
        "K2_Int_RaiseError",
        "K2_Int_FormResetVersion",
        "OverwriteMinorVersion",
        "IgnoreIfExist",
        "Overwrite",
        "K2_Int_VersionComments",
        "K2_Int_CheckOutDocument",
        "K2_Int_SiteUrl",
        "K2_Int_SiteTitle",
        "K2_Int_ListId",
        "K2_Int_ListTitle",
        "K2_Int_SmartObjectSystemName",
        "K2_Int_OverwriteExistingForms",
        "K2_Int_SourceUrl",
        "K2_Int_NewFormUrl",
        "K2_Int_EditFormUrl",
        "K2_Int_DisplayFormUrl",
        "K2_Int_CategoryId",
        "IsDefault",
        "ListContentTypeId",
        "K2_Int_IgnoreMissingDocument",
        "K2_Int_IgnoreEmptyPayload",
        "K2_Int_ContinueIfCheckedOut",
        "K2_Int_DeleteCheckedOutDocument",
        "K2_Int_UseCheckedInVersion",
        "K2_Int_UseCheckedOutVersion",
        "K2_Int_IgnoreMissingItem",
        "AttachmentLink",
        "ListItemID",
        "K2_Int_CheckinMinorVersion",
        "K2_Int_IgnoreConflicts",
        "AddedBy",
        "DateAdded",
        "calculatedfieldtypeasstring",
        "SharePoint_TimeZone",
        "K2_Int_ListItemId",
        "K2_Int_UserAndOrGroup",
        "K2_Int_PermissionLevel",
        "K2_Int_LookupDisplayColumnName",
        "K2_Int_LookupDisplayColumnValue",
        "_ModerationComments",
        "K2_Int_UserName",
        "K2_Int_UserDisplayName",
        "K2_Int_UserEmail",
        "K2_Int_TermStoreId",
        "K2_Int_TermStoreName",
        "K2_Int_TermSetName",
        "K2_Int_TermId",
        "K2_Int_TermSetId",
        "K2_Int_Label",
        "K2_Int_DefaultTerm",
        "K2_Int_HasChildTerms",
        "K2_Int_ParentTermId",
        "K2_Int_ParentTermLabel",
        "K2_Int_Path",
        "K2_Int_ViewTitle"
      };
    }

    /// <summary>
    /// Fetches the XML fresh from the server instead of reusing an already built model, using the
    /// namespace ObjectName as service instance name, as GetItem does.
    /// </summary>
    public override Stream GetItemDefinition(TypeRef typeRef)
    {
      string name = FormalNamespace.Parse(typeRef.Namespace).ObjectName;
      string serviceObjectXML = ServerLayer.GetServiceObject(typeRef.Name, name);

      return GetItemDefinitionFromXML(typeRef, serviceObjectXML);
    }

    /// <summary>
    /// Copies the XML string unchanged into a UTF-8 memory stream with no XML declaration and
    /// rewinds it to the start. The caller owns the stream and must dispose it.
    /// </summary>
    private Stream GetItemDefinitionFromXML(TypeRef typeRef, string serviceObjectXML)
    {
      var ms = new MemoryStream();

      var settings = new XmlWriterSettings();
      settings.Encoding = System.Text.Encoding.UTF8;
      settings.OmitXmlDeclaration = true;
      // CloseOutput false keeps the MemoryStream open when the writer is disposed, which the Seek
      // and the return below depend on.
      settings.CloseOutput = false;

      using (XmlWriter writer = XmlWriter.Create(ms, settings))
      {
        // WriteRaw writes the text as given, without escaping or validating it.
        writer.WriteRaw(serviceObjectXML);
        writer.Flush();
      }
      // Rewinds the stream so readers and the hash calculation start at the first byte.
      ms.Seek(0, SeekOrigin.Begin);

      return ms;
    }

    /// <summary>
    /// Deploys in stages. It reads the packaged XML, makes the name and display name match the
    /// model, and resolves the service instance GUID. For the SharePoint service type it then
    /// retargets list, lookup, field and term metadata to the target environment. Finally it sends
    /// the XML and the parsed ServiceObject together. Every rewrite updates both, so the server
    /// receives them in step.
    /// </summary>
    public override DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
    {
      string serviceObjectXML = string.Empty;
      using (var definitionStream = complexType.Definition.OpenRead())
      {
        definitionStream.Seek(0, SeekOrigin.Begin);
        using (XmlTextReader txtReader = new XmlTextReader(definitionStream))
        {
          // A null XmlResolver stops external resources in the packaged XML from being fetched
          // during Load.
          txtReader.XmlResolver = null;
          XmlDocument doc = new XmlDocument();
          doc.Load(txtReader);
          // The definition is reserialised through XmlDocument, so later stages work on its
          // InnerXml text, not on the raw packaged bytes.
          serviceObjectXML = doc.InnerXml;
        }
      }

      ServiceObject serviceObject = ServiceObject.Create(serviceObjectXML);

      //Checking that the name is the same (so no name change has happend)
      if (!serviceObject.Name.Equals(complexType.Name, StringComparison.OrdinalIgnoreCase))
      {
        serviceObject.Name = complexType.Name;
        XDocument xdoc = XDocument.Parse(serviceObjectXML, LoadOptions.PreserveWhitespace);
        XElement element = xdoc.Element("object");
        if (element != null)
        {
          element.Attribute("name").Value = complexType.Name;
        }
        serviceObjectXML = xdoc.ToString();
      }

      //Checking that the display name is the same (so no display name change has happend)
      if (!serviceObject.DisplayName.Equals(complexType.DisplayName, StringComparison.OrdinalIgnoreCase))
      {
        serviceObject.DisplayName = complexType.DisplayName;
        XDocument xdoc = XDocument.Parse(serviceObjectXML, LoadOptions.PreserveWhitespace);
        // The display name lives at object/metadata/display/displayname in the service object XML.
        XElement element = xdoc.Element("object").Element("metadata").Element("display").Element("displayname");
        if (element != null)
        {
          element.Value = complexType.DisplayName;
        }
        serviceObjectXML = xdoc.ToString();
      }

      // Finds the service instance reference added by GetComplexItem by its exact, case-sensitive
      // namespace. Its Name is the target service instance name.
      var actualSmartObjectName = complexType.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartObjects/ServiceInstance")).FirstOrDefault();
      if (actualSmartObjectName != null)
      {
        serviceObject.ServiceInstanceName = actualSmartObjectName.Name;
      }

      //Getting the settings for this SmartObject
      var serviceInstanceGuidRef = this.RuntimeService.GetItem(GetItemOptions.Create(new PropertyRef(actualSmartObjectName, "Guid", new TypeRef(DataType.Guid)))).Result;
      var serviceInstanceGuidRefProperty = serviceInstanceGuidRef as Property;
      var serviceInstanceIsExtendableRef = this.RuntimeService.GetItem(GetItemOptions.Create(new PropertyRef(actualSmartObjectName, Resources.IsExtendibleProperty, new TypeRef(DataType.Boolean)))).Result;
      var serviceInstanceIsExtendableRefProperty = serviceInstanceIsExtendableRef as Property;

      // The service instance GUID is mandatory, because the final deploy call needs it to pick the
      // target instance.
      if (serviceInstanceGuidRefProperty == null)
      {
        throw new ArgumentNullException("serviceInstanceGuid");
      }

      string serviceInstanceGuidValue = serviceInstanceGuidRefProperty.GetValue();
      if (string.IsNullOrEmpty(serviceInstanceGuidValue))
      {
        throw new ArgumentNullException("serviceInstanceGuidValue");
      }

      // Extensibility defaults to true when the property is missing or its value does not parse as
      // a boolean.
      bool serviceInstanceIsExtendable = true;
      if (serviceInstanceIsExtendableRefProperty != null)
      {
        if (bool.TryParse(serviceInstanceIsExtendableRefProperty.GetValue(), out serviceInstanceIsExtendable) == false)
        {
          serviceInstanceIsExtendable = true;
        }
      }

      //Check if this is a SharePoint List
      if (actualSmartObjectName.BaseType.Name.Equals(Resources.SharePointServiceType, StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          //Check if there is a referene to a List
          TypeRef listTypeRef = complexType.References.OfType<TypeRef>().Where(x => x.BaseType.Name.Equals("List")).FirstOrDefault();
          if (listTypeRef != null)
          {
            // The list is resolved in the deploy query context with its members, so ListName, Id
            // and content type values come from the target environment.
            ComplexType listTypeRefComplexType = queryContext.GetItem(GetItemOptions.CreateInclude(listTypeRef, GetOptionFlags.Members)).Result as ComplexType;
            if (listTypeRefComplexType != null)
            {
              if (!string.IsNullOrEmpty(serviceObjectXML))
              {
                var serviceObjectDocument = XDocument.Parse(serviceObjectXML, LoadOptions.PreserveWhitespace);
                // Service metadata keys are the key elements under object/metadata/service. The
                // Where lookups below pick them by their name attribute.
                IEnumerable<XElement> serviceElements = serviceObjectDocument.Element("object").Element("metadata").Element("service").Elements("key");
                bool isChoice = false;
                // Choice objects are detected by the root type attribute being exactly "Choice".
                // Only they get the association, lookup parent and name updates when a field's
                // internal name changes.
                if (serviceObjectDocument.Element("object") != null && serviceObjectDocument.Element("object").Attribute("type") != null && serviceObjectDocument.Element("object").Attribute("type").Value.Equals("Choice"))
                {
                  isChoice = true;
                }

                //The deployed SO was also a SP SO
                if (serviceElements.Any())
                {
                  //Updating the get in the service definition
                  string listName = listTypeRefComplexType.GetMember<Property>("ListName").GetValue();
                  string listTitle = listTypeRefComplexType.Name;
                  string siteTitle = FormalNamespace.Parse(listTypeRefComplexType.Namespace).ObjectName;

                  // Each metadata update writes the key in the XML and the same key in the parsed
                  // ServiceObject, keeping the two in step.
                  serviceElements.Where(x => x.Attribute("name").Value == Resources.ServiceObjectSharepointListTitleProperty).FirstOrDefault().Value = listTitle;
                  serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointListTitleProperty].Value = listTitle;

                  if (!string.IsNullOrEmpty(listName))
                  {
                    serviceElements.Where(x => x.Attribute("name").Value == Resources.ServiceObjectSharepointListNameProperty).FirstOrDefault().Value = listName;
                    serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointListNameProperty].Value = listName;
                  }

                  if (!string.IsNullOrEmpty(siteTitle))
                  {
                    serviceElements.Where(x => x.Attribute("name").Value == Resources.ServiceObjectSharepointSiteProperty).FirstOrDefault().Value = siteTitle;
                    serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointSiteProperty].Value = siteTitle;
                  }

                  //Docuent Library ListGuid
                  Property listId = listTypeRefComplexType.Members.OfType<Property>().Where(x => x.Name.Equals("Id")).FirstOrDefault();
                  if (listId != null)
                  {
                    serviceElements.Where(x => x.Attribute("name").Value == Resources.ServiceObjectSharepointListGuidProperty).FirstOrDefault().Value = listId.GetValue();
                    serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointListGuidProperty].Value = listId.GetValue();
                  }

                  //Updating the LookupLists
                  IEnumerable<PropertyRef> lookupListsReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("List"));
                  HashSet<Tuple<Guid, Guid>> lookupListGuids = new HashSet<Tuple<Guid, Guid>>();
                  //Getting all the references and their guids
                  foreach (PropertyRef lookupListPropertyRef in lookupListsReferences)
                  {
                    // The resolved property gives the list's Id in the target environment, and the
                    // reference still holds the source GUID. Each old-to-new pair goes into a set,
                    // so repeated references count once.
                    var lookupListPropertyValue = queryContext.GetItem(GetItemOptions.Create(lookupListPropertyRef)).Result as Property;
                    if (lookupListPropertyValue != null)
                    {
                      var lookupListGuid = new Guid(lookupListPropertyValue.GetValue());
                      var oldLookupListGuid = new Guid(lookupListPropertyRef.GetValueRefFromReference().Value.ToString());
                      lookupListGuids.Add(new Tuple<Guid, Guid>(oldLookupListGuid, lookupListGuid));
                    }
                  }

                  if (lookupListGuids.Count > 0)
                  {
                    // The lookup list key is replaced by the new GUIDs in braces, each followed by
                    // ';'. For example, two lists g1 and g2 give "{g1};{g2};", and
                    // EnumerableGuidSplit reads this back without a trailing empty entry. Order
                    // follows the set's enumeration.
                    StringBuilder sb = new StringBuilder();
                    foreach (Tuple<Guid, Guid> lookupListGuidTuple in lookupListGuids)
                    {
                      sb.Append("{" + lookupListGuidTuple.Item2.ToString() + "};");
                      Guid newListGuid = lookupListGuidTuple.Item2;
                      Guid oldListGuid = lookupListGuidTuple.Item1;

                      //Updating the serviceObject property
                      var lookupListServicePropertyNode = serviceObjectDocument.XPathSelectElements("//key[@name='lookuplist' and .='" + oldListGuid.ToString("B") + "']");
                      foreach (var node in lookupListServicePropertyNode)
                      {
                        if (!node.Value.Equals(newListGuid.ToString("B")))
                        {
                          node.Value = newListGuid.ToString("B");
                        }
                      }
                    }
                    serviceElements.Where(x => x.Attribute("name").Value == Resources.ServiceObjectSharepointLookupListNameProperty).FirstOrDefault().Value = sb.ToString();
                  }

                  //Updating Documentset folder content type id in the metadata
                  string contentTypeId = listTypeRefComplexType.GetMember<Property>(Resources.DefaultContentTypeId).GetValue();
                  if (!string.IsNullOrEmpty(contentTypeId))
                  {
                    serviceElements.Where(x => x.Attribute("name").Value == Resources.DefaultContentTypeId).FirstOrDefault().Value = contentTypeId;
                    serviceObject.Metadata.ServiceElements[Resources.DefaultContentTypeId].Value = contentTypeId;
                  }

                  //Updating the Documentset content type for Document types in the metadata
                  if (serviceElements.Where(x => x.Attribute("name").Value.Equals(Resources.Type, StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value.Equals(Resources.DocumentSet, StringComparison.OrdinalIgnoreCase))
                  {
                    string id = listTypeRefComplexType.GetMember<Property>(Resources.ContentTypeId).GetValue();
                    if (!string.IsNullOrEmpty(id))
                    {
                      serviceElements.Where(x => x.Attribute("name").Value.Equals(Resources.ContentTypeId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value = id;
                      serviceObject.Metadata.ServiceElements[Resources.ContentTypeId].Value = id;
                    }
                  }

                  //Updating the smartobject name for the list when doing a docset item
                  var serviceObjectType = serviceElements.Where(x => x.Attribute("name").Value.Equals(Resources.ServiceObjectSharepointDocumentSetServiceObjectReference, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                  // For document types that reference a document set service object, a rename of
                  // this model is carried into that reference.
                  if (serviceElements.Where(x => x.Attribute("name").Value.Equals(Resources.Type, StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value.Equals(Resources.DocumentType, StringComparison.OrdinalIgnoreCase) &&
                     serviceObjectType != null && serviceObjectType.Value != string.Empty)
                  {
                    string docSetSOName = serviceObjectType.Value;
                    string soNameChange = string.Empty;
                    var sochanges = complexType.GetChanges();
                    if (sochanges != null)
                    {
                      // Takes the first Name change whose new value is the current name and
                      // replaces the old name inside the stored reference. For example, with
                      // Orders renamed to Invoices, OrdersDocs becomes InvoicesDocs. Replace
                      // changes every occurrence.
                      foreach (var changes in sochanges.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")))
                      {
                        if (changes.NewValue != null &&
                            changes.OldValue != null &&
                            changes.NewValue.Equals(complexType.Name))
                        {
                          string oldSOName = changes.OldValue.ToString();
                          string newSOName = changes.NewValue.ToString();
                          soNameChange = docSetSOName.Replace(oldSOName, newSOName);
                          break;
                        }
                      }
                    }

                    if (!string.IsNullOrEmpty(soNameChange))
                    {
                      serviceElements.Where(x => x.Attribute("name").Value.Equals(Resources.ServiceObjectSharepointDocumentSetServiceObjectReference, StringComparison.OrdinalIgnoreCase)).FirstOrDefault().Value = soNameChange;
                      serviceObject.Metadata.ServiceElements[Resources.ServiceObjectSharepointDocumentSetServiceObjectReference].Value = soNameChange;
                    }
                  }

                  //Updating the internal name if it has changed
                  IEnumerable<PropertyRef> internalNamesReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("InternalName", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef internalNameReference in internalNamesReferences)
                  {
                    using (var internalNameChange = new ChangesVisitor())
                    {
                      internalNameChange.Begin(internalNameReference);
                      foreach (var internalNameChanges in internalNameChange.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (internalNameChanges.NewValue != null &&
                            internalNameChanges.NewValue is ValueRef &&
                            internalNameChanges.OldValue != null &&
                            internalNameChanges.OldValue is ValueRef)
                        {
                          string newInternalName = ((ValueRef)internalNameChanges.NewValue).Value.ToString();
                          string oldInternalName = ((ValueRef)internalNameChanges.OldValue).Value.ToString();

                          if (!newInternalName.Equals(oldInternalName))
                          {
                            // Property nodes named with the old internal name are renamed, so the
                            // service object's properties follow the field's new internal name.
                            foreach (var serviceObjectPropertyNode in serviceObjectDocument.XPathSelectElements("//property[@name='" + oldInternalName + "']"))
                            {
                              if (serviceObjectPropertyNode.Attribute("name").Value.Equals(oldInternalName))
                              {
                                serviceObjectPropertyNode.SetAttributeValue("name", newInternalName);
                              }
                            }

                            //Metadata
                            if (isChoice) //Metadata is not required for other types
                            {
                              //Metadata - Service - AssociationPropName
                              string associationpropname = serviceObject.Metadata.ServiceElements["associationpropname"].Value;
                              string lookupParemtField = serviceObject.Metadata.ServiceElements["lookupparentfield"].Value;
                              if (associationpropname.Equals(oldInternalName))
                              {
                                serviceElements.Where(x => x.Attribute("name").Value == "associationpropname").FirstOrDefault().Value = newInternalName;
                                serviceObject.Metadata.ServiceElements["associationpropname"].Value = newInternalName;
                              }

                              //Metadata - Service - LookupParentField
                              if (lookupParemtField.Equals(oldInternalName))
                              {
                                serviceElements.Where(x => x.Attribute("name").Value == "lookupparentfield").FirstOrDefault().Value = newInternalName;
                                serviceObject.Metadata.ServiceElements["lookupparentfield"].Value = newInternalName;
                              }

                              //Name
                              string soNamePostfix = "_" + oldInternalName;
                              // Choice objects named with a trailing underscore and the internal
                              // name are renamed to follow it. For example, Tasks_Status becomes
                              // Tasks_TaskStatus when Status becomes TaskStatus.
                              if (complexType.Name.EndsWith(soNamePostfix))
                              {
                                string soNewName = complexType.Name.Replace(soNamePostfix, "_" + newInternalName);
                                if (!soNewName.Equals(complexType.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                  // The model is renamed inside a committed changeset, and then
                                  // the ServiceObject and the root name attribute take the same
                                  // name.
                                  using (var changeSet = complexType.Model.CreateChangeset(string.Format(Resources.ChangeSOSystemNameChangeset, complexType.Name)))
                                  {
                                    complexType.Name = soNewName;
                                    changeSet.Commit();
                                  }

                                  serviceObject.Name = soNewName;
                                  XElement element = serviceObjectDocument.Element("object");
                                  if (element != null)
                                  {
                                    element.Attribute("name").Value = soNewName;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the ENtityPropertyName if it has changed
                  IEnumerable<PropertyRef> entityPropertyNamesReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("EntityPropertyName", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef entityPropertyNameReference in entityPropertyNamesReferences)
                  {
                    using (var entityPropertyNameChange = new ChangesVisitor())
                    {
                      entityPropertyNameChange.Begin(entityPropertyNameReference);
                      foreach (var entityPropertyNameChanges in entityPropertyNameChange.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (entityPropertyNameChanges.NewValue != null &&
                            entityPropertyNameChanges.NewValue is ValueRef &&
                            entityPropertyNameChanges.OldValue != null &&
                            entityPropertyNameChanges.OldValue is ValueRef)
                        {
                          string newEntityPropertyName = ((ValueRef)entityPropertyNameChanges.NewValue).Value.ToString();
                          string oldEntityPropertyName = ((ValueRef)entityPropertyNameChanges.OldValue).Value.ToString();

                          if (!newEntityPropertyName.Equals(oldEntityPropertyName))
                          {
                            // Entity property name keys are matched by the text equal to the old
                            // value and set to the new one.
                            var serviceObjectEntityPropertyNameNodes = serviceObjectDocument.XPathSelectElements("//key[@name='entitypropertyname' and .='" + oldEntityPropertyName + "']");
                            foreach (var node in serviceObjectEntityPropertyNameNodes)
                            {
                              if (!node.Value.Equals(newEntityPropertyName))
                              {
                                node.Value = newEntityPropertyName;
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the LookupList if it has changed
                  IEnumerable<PropertyRef> lookupFieldsReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("LookupList", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef lookupFieldReferenceProperty in lookupFieldsReferences)
                  {
                    TypeRef lookupFieldReferenceBaseType = lookupFieldReferenceProperty.Target as TypeRef;
                    if (lookupFieldReferenceBaseType != null)
                    {
                      using (var lookupFieldProperty = new ChangesVisitor())
                      {
                        // Begin runs on the field TypeRef, not on the property ref, because a
                        // change of the field's namespace is what signals a move to another site.
                        lookupFieldProperty.Begin(lookupFieldReferenceBaseType);
                        var changesNamesppace = lookupFieldProperty.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Namespace"));
                        if (changesNamesppace.Any())
                        {
                          // Reads the ObjectName of the field namespace's RootNamespace. For field
                          // namespaces built in GetComplexItem (list under site), this is the site
                          // segment.
                          string oldParentSiteURLSetting = FormalNamespace.Parse(FormalNamespace.Parse(lookupFieldReferenceBaseType.Namespace).RootNamespace).ObjectName;
                          string newParentSiteURLSetting = string.Empty;
                          foreach (PropertyChangeInstruction changes in changesNamesppace)
                          {
                            // Each namespace change gives the site segment of the field's previous
                            // namespace. The last one that differs from the current segment is
                            // kept.
                            string changeOldFieldSiteURLSetting = FormalNamespace.Parse(FormalNamespace.Parse(changes.OldValue.ToString()).RootNamespace).ObjectName;
                            if (!oldParentSiteURLSetting.Equals(changeOldFieldSiteURLSetting))
                            {
                              if (!changeOldFieldSiteURLSetting.Equals(newParentSiteURLSetting))
                              {
                                newParentSiteURLSetting = changeOldFieldSiteURLSetting;
                              }
                            }
                          }

                          //Updating the LookupListSiteUrl if it has changed
                          var serviceLookupListSiteURLsNodes = serviceObjectDocument.XPathSelectElements("//key[@name='LookupListSiteUrl']");
                          foreach (var node in serviceLookupListSiteURLsNodes)
                          {
                            // LookupListSiteUrl keys still holding that previous site segment are
                            // rewritten to the current one. Nothing changes when no namespace
                            // change named a different site.
                            if (!string.IsNullOrEmpty(newParentSiteURLSetting) && node.Value.Equals(newParentSiteURLSetting, StringComparison.OrdinalIgnoreCase))
                            {
                              node.Value = oldParentSiteURLSetting;
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the LookupParentField if it has changed
                  IEnumerable<PropertyRef> lookupParentFieldReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("LookupParentField", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef lookupParentFieldReference in lookupParentFieldReferences)
                  {
                    using (var lookupParentFieldProperty = new ChangesVisitor())
                    {
                      lookupParentFieldProperty.Begin(lookupParentFieldReference);
                      foreach (var lookupParentFieldChanges in lookupParentFieldProperty.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (lookupParentFieldChanges.NewValue != null &&
                            lookupParentFieldChanges.NewValue is ValueRef &&
                            lookupParentFieldChanges.OldValue != null &&
                            lookupParentFieldChanges.OldValue is ValueRef)
                        {
                          string newLookupParentField = ((ValueRef)lookupParentFieldChanges.NewValue).Value.ToString();
                          string oldLookupParentField = ((ValueRef)lookupParentFieldChanges.OldValue).Value.ToString();

                          if (!newLookupParentField.Equals(oldLookupParentField))
                          {
                            // Lookup parent field keys holding the old value take the new one. The
                            // comparison is exact text.
                            var serviceObjectLookupParentFieldNodes = serviceObjectDocument.XPathSelectElements("//key[@name='lookupparentfield' and .='" + oldLookupParentField + "']");
                            foreach (var node in serviceObjectLookupParentFieldNodes)
                            {
                              if (!node.Value.Equals(newLookupParentField))
                              {
                                node.Value = newLookupParentField;
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the LookField if it has changed
                  IEnumerable<PropertyRef> lookupFieldReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("LookupField", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef lookupFieldReference in lookupFieldReferences)
                  {
                    using (var lookupFieldProperty = new ChangesVisitor())
                    {
                      lookupFieldProperty.Begin(lookupFieldReference);
                      foreach (var lookupFieldChanges in lookupFieldProperty.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (lookupFieldChanges.NewValue != null &&
                              lookupFieldChanges.NewValue is ValueRef &&
                              lookupFieldChanges.OldValue != null &&
                              lookupFieldChanges.OldValue is ValueRef)
                        {
                          string newLookupFieldValue = ((ValueRef)lookupFieldChanges.NewValue).Value.ToString();
                          string oldLookupFieldValue = ((ValueRef)lookupFieldChanges.OldValue).Value.ToString();

                          if (!newLookupFieldValue.Equals(oldLookupFieldValue))
                          {
                            // Lookup field keys holding the old value take the new one. The
                            // comparison is exact text.
                            var serviceLookupFieldNodes = serviceObjectDocument.XPathSelectElements("//key[@name='lookupfield' and .='" + oldLookupFieldValue + "']");
                            foreach (var node in serviceLookupFieldNodes)
                            {
                              if (!node.Value.Equals(newLookupFieldValue))
                              {
                                node.Value = newLookupFieldValue;
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the TermStoreId if it has changed
                  IEnumerable<PropertyRef> termStoreFieldReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("TermStoreId", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef termStoreFieldReference in termStoreFieldReferences)
                  {
                    using (var termStoreIdProperty = new ChangesVisitor())
                    {
                      termStoreIdProperty.Begin(termStoreFieldReference);
                      foreach (var termStoreIdChanges in termStoreIdProperty.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (termStoreIdChanges.NewValue != null &&
                              termStoreIdChanges.NewValue is ValueRef &&
                              termStoreIdChanges.OldValue != null &&
                              termStoreIdChanges.OldValue is ValueRef)
                        {
                          string newTermStoreIdValue = ((ValueRef)termStoreIdChanges.NewValue).Value.ToString();
                          string oldTermStoreIdValue = ((ValueRef)termStoreIdChanges.OldValue).Value.ToString();

                          if (!newTermStoreIdValue.Equals(oldTermStoreIdValue))
                          {
                            // Term store GUIDs sit in guid elements below the termstoreid keys.
                            // They are compared ignoring case, so upper or lower case hex both
                            // match.
                            var serviceTermStoreIdNodes = serviceObjectDocument.XPathSelectElements("//key[@name='termstoreid']").Descendants("guid");
                            foreach (var node in serviceTermStoreIdNodes)
                            {
                              if (node.Value.Equals(oldTermStoreIdValue, StringComparison.OrdinalIgnoreCase) && !node.Value.Equals(newTermStoreIdValue, StringComparison.OrdinalIgnoreCase))
                              {
                                node.Value = newTermStoreIdValue;
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  //Updating the TermSetId if it has changed
                  IEnumerable<PropertyRef> termSetFieldReferences = complexType.References.OfType<PropertyRef>().Where(x => x.Name.Equals("TermSetId", StringComparison.OrdinalIgnoreCase) && x.Target is TypeRef && ((TypeRef)x.Target).BaseType.Name.Equals("Field"));
                  foreach (PropertyRef termSetFieldReference in termSetFieldReferences)
                  {
                    using (var termSetIdProperty = new ChangesVisitor())
                    {
                      termSetIdProperty.Begin(termSetFieldReference);
                      foreach (var termSetIdChanges in termSetIdProperty.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value")))
                      {
                        if (termSetIdChanges.NewValue != null &&
                              termSetIdChanges.NewValue is ValueRef &&
                              termSetIdChanges.OldValue != null &&
                              termSetIdChanges.OldValue is ValueRef)
                        {
                          string newTermSetIdValue = ((ValueRef)termSetIdChanges.NewValue).Value.ToString();
                          string oldTermSetIdValue = ((ValueRef)termSetIdChanges.OldValue).Value.ToString();

                          if (!newTermSetIdValue.Equals(oldTermSetIdValue))
                          {
                            // Term set GUIDs are retargeted the same way as term store GUIDs,
                            // through the guid elements below the termsetid keys.
                            var serviceTermSetIdNodes = serviceObjectDocument.XPathSelectElements("//key[@name='termsetid']").Descendants("guid");
                            foreach (var node in serviceTermSetIdNodes)
                            {
                              if (node.Value.Equals(oldTermSetIdValue, StringComparison.OrdinalIgnoreCase) && !node.Value.Equals(newTermSetIdValue, StringComparison.OrdinalIgnoreCase))
                              {
                                node.Value = newTermSetIdValue;
                              }
                            }
                          }
                        }
                      }
                    }
                  }

                  // The edited document replaces the XML only inside this branch. Without service
                  // keys, or without a resolvable list, the XML from the name stages is deployed
                  // unchanged.
                  serviceObjectXML = serviceObjectDocument.ToString();
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          throw ex;
        }
      }

      if (actualSmartObjectName.BaseType.Name.Equals(Resources.SharePointServiceType, StringComparison.OrdinalIgnoreCase))
      {
        // The service instance GUID text must parse as a Guid. The server's boolean result maps to
        // Success or Fail.
        return (ServerLayer.DeployServiceObject(new Guid(serviceInstanceGuidValue), serviceObject, serviceObjectXML)) ? new DeploymentResult(DeploymentResultStatus.Success) : new DeploymentResult(DeploymentResultStatus.Fail);
      }
      // Service instances of other types skip the retargeting and deploy the XML with only the
      // name and display name made to match the model.
      return (ServerLayer.DeployServiceObject(new Guid(serviceInstanceGuidValue), serviceObject, serviceObjectXML)) ? new DeploymentResult(DeploymentResultStatus.Success) : new DeploymentResult(DeploymentResultStatus.Fail);
    }
  }
}
