/*
 * Builds the JSON tree that the designer shows for an item reference: a category node whose
 * children are the properties a SmartObject method returns, plus resolver or file sub-items under
 * some of them. GetDataForItemReferenceItemProvider reads the incoming JSON item and picks one of
 * three paths. A query item goes to EvaluateQueryReferences. An item that carries a definition
 * goes to the XML-driven overload. Anything else goes to the live lookup against the SmartObject
 * server. All paths build into the shared head and field members and return the shared result
 * serialized. Because of that shared state, one instance should not run these calls concurrently.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Config.CtxPlugin.SmartObjectPlugin;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Config.CtxPlugin.ItemReferencesContextPlugin
{
  public class ItemReferencesContextPlugin
  {
    #region " Private Members "

    /// <summary>
    /// Root category node of the tree being built; every public builder replaces it and then stores
    /// it in result.update.
    /// </summary>
    private ItemReferencePropertyItem head;
    /// <summary>
    /// Last property node created; later steps in the same loop iteration attach sub-items to it.
    /// </summary>
    private ItemReferencePropertyItem field;
    /// <summary>
    /// Cached client; ReturnItemReferenceProperties disposes it and clears it after each lookup, so
    /// the next access resolves a new one.
    /// </summary>
    private ISmartObjectClientServerClient _smartObjectClientServer;
    private IServiceProvider _serviceProvider;
    private CtxPluginGeneral general = new CtxPluginGeneral();
    private CtxPluginException exception = new CtxPluginException();
    /// <summary>
    /// Created once per instance; each call overwrites its update and serializes the whole object.
    /// </summary>
    private ItemProviderResult<ItemReferencePropertyItem> result = new ItemProviderResult<ItemReferencePropertyItem>();
    #endregion

    #region " Public Methods "

    /// <summary>
    /// Takes the JSON form of an ItemReferencePropertyItem and returns a JSON string: either the
    /// serialized result or an error payload from CtxPluginException.
    /// </summary>
    public String GetDataForItemReferenceItemProvider(String sourceItem)
    {
      // Null or empty input skips deserialization entirely and leaves infoParent null.
      var infoParent = string.IsNullOrEmpty(sourceItem) ? null : JsonConvert.DeserializeObject<ItemReferencePropertyItem>(sourceItem);
      if (infoParent != null)
      {
        // The type check comes first, so a query item is evaluated even when it also carries a
        // definition.
        if (infoParent.type == SmartObjectItemTypes.ItemReferenceQuery)
        {
          return EvaluateQueryReferences(infoParent);
        }
        // A non-empty definition means property metadata is read from that XML rather than fetched
        // from the server.
        if (!string.IsNullOrEmpty(infoParent.definition))
        {
          return ReturnItemReferenceProperties(infoParent.systemName, infoParent.smartObjectSystemName, infoParent.smartObjectMethod, infoParent.definition);
        }
        return ReturnItemReferenceProperties(infoParent.systemName, infoParent.smartObjectSystemName, infoParent.smartObjectMethod);
      }
      // Only reached when infoParent is null, so this serializes a null object rather than a
      // result.
      return general.SerializeObject(infoParent);
    }
    #endregion
    public IServiceProvider serviceProvider
    {
      // Lazily creates a ServerConnectionClass on first use unless a provider was injected through
      // the setter.
      get => _serviceProvider ?? (_serviceProvider = new ServerConnectionClass());
      set => _serviceProvider = value;
    }

    public ISmartObjectClientServerClient smartObjectClientServer
    {
      get
      {
        if (_smartObjectClientServer != null)
        {
          return _smartObjectClientServer;
        }
        // Resolves the client through the service provider on first access and caches it until it
        // is cleared or replaced.
        _smartObjectClientServer = (ISmartObjectClientServerClient)serviceProvider.GetService(typeof(ISmartObjectClientServerClient));
        return _smartObjectClientServer;
      }
      set => _smartObjectClientServer = value;
    }

    #region " Item Reference Methods "

    /// <summary>
    /// Connects to the server, loads the SmartObject and its method, and turns each return property
    /// into a node. Any exception, including a failed bool.Parse, comes back as the error JSON
    /// instead of the result.
    /// </summary>
    public string ReturnItemReferenceProperties(string itemReferenceSystemName, string smoSystemName, string methodSystemName)
    {
      try
      {
        // The using block disposes the client at its end, and the finally block then clears the
        // cache so a later call fetches a fresh client.
        using (smartObjectClientServer)
        {
          var so = smartObjectClientServer.GetSmartObject(smoSystemName);
          if (so != null)
          {
            head = new ItemReferencePropertyItem
            {
              systemName = itemReferenceSystemName,
              name = so.Metadata.DisplayName,
              title = so.Metadata.DisplayName,
              isCategory = true,
              componentId = 50008,
              isDraggable = false,
              items = new VariantListCollection<ItemReferencePropertyItem>(),
              type = SmartObjectItemTypes.Form,
              defaultType = SmartObjectItemTypes.Form
            };

            var sOMethod = so.GetMethod(methodSystemName);
            if (sOMethod != null)
            {
              var returnProperties = sOMethod.ReturnProperties;
              if (returnProperties != null && returnProperties.Count != 0)
              {
                foreach (SmartProperty smartProperty in returnProperties)
                {
                  // A property is hidden when it carries a UserSelectionMode element and its name
                  // ends in _Value or _Value_. For example, Manager_Value with that element is
                  // hidden, while Manager is shown.
                  var hidden = (smartProperty.Name.EndsWith("_Value_") || smartProperty.Name.EndsWith("_Value")) &&
                               smartProperty.Metadata.ServiceElements.GetIndexByName("UserSelectionMode") != -1;
                  if (!hidden)
                  {
                    var propertyType = SmartObjectItemTypesConverter.FromSmartObjectPropertyType(smartProperty.Type);
                    field = new ItemReferencePropertyItem
                    {
                      systemName = itemReferenceSystemName,
                      name = smartProperty.Metadata.DisplayName,
                      componentId = 50008,
                      title = smartProperty.Metadata.DisplayName,
                      smartObjectMethod = methodSystemName,
                      smartObjectSystemName = smoSystemName,
                      smartObjectPropertySystemName = smartProperty.Name,
                      type = propertyType,
                      defaultType = propertyType
                    };

                    head.items.Add(field);
                  }

                  // Image and File properties bind to the name with .XML appended (Photo becomes
                  // Photo.XML) and get FileName and Content children. This runs on field, the most
                  // recently created node.
                  if (smartProperty.Type == PropertyType.Image || smartProperty.Type == PropertyType.File)
                  {
                    field.smartObjectPropertySystemName = smartProperty.Name + ".XML";
                    field.items = CreateFileProperties(smartProperty.Name, smartProperty.Metadata.DisplayName, smartProperty.Type, methodSystemName, smoSystemName);
                  }

                  // A UserSelectionMode element marks a user or group picker, and its node gets
                  // resolver sub-items.
                  if (smartProperty.Metadata.ServiceElements.GetIndexByName("UserSelectionMode") != -1)
                  {
                    // A mode of PEOPLEONLY (in any case) or exactly 0 means a user; any other
                    // value means a group.
                    var isUser = string.Equals(smartProperty.Metadata.ServiceElements["UserSelectionMode"].Value, "PEOPLEONLY", StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(smartProperty.Metadata.ServiceElements["UserSelectionMode"].Value, "0");
                    field.resolverType = isUser ? "User" : "Group";
                    // A hidden _Value property adds only a display-name child, attached to field
                    // as it stands from the earlier loop step.
                    if (hidden)
                    {
                      field.items.Add(CreateItemProperty(smartProperty.Name, Resources.Property_Value, methodSystemName, smoSystemName, isUser ? "UserDisplayName" : "GroupDisplayName"));
                    }
                    else
                    {
                      // bool.Parse throws on anything other than true or false, and the outer
                      // catch turns that into an error response.
                      var allowsMultiple = smartProperty.Metadata.ServiceElements.GetIndexByName("AllowMultiples") != -1 && bool.Parse(smartProperty.Metadata.ServiceElements["AllowMultiples"].Value);
                      field.items.Add(CreateItemProperty(smartProperty.Name, Resources.Property_Name, methodSystemName, smoSystemName, isUser ? "UserFQN" : "GroupFQN"));
                      field.items.Add(CreateItemProperty(smartProperty.Name, Resources.Property_Email, methodSystemName, smoSystemName, isUser ? "UserEmail" : "GroupEmail"));
                    }
                  }
                }
              }
            }
          }
          result.update = head;
        }
      }
      catch (Exception e)
      {
        // The error string is returned directly, so result is not serialized for a failed lookup.
        return exception.BuildErrorFromException(e);
      }
      finally
      {
        _smartObjectClientServer = null;
      }

      return general.SerializeObject(result);
    }

    /// <summary>
    /// Builds the same tree offline from an XML definition. The display name stays null because no
    /// SmartObject is loaded. The ArgumentNullException for an empty definition is not caught here.
    /// </summary>
    public string ReturnItemReferenceProperties(string itemReferenceSystemName, string smoSystemName, string methodSystemName, string definition)
    {
      if (string.IsNullOrEmpty(definition))
        throw new ArgumentNullException("definition");

      // Picks the first method element whose name attribute equals methodSystemName. A null
      // methodSystemName is compared as an empty string, so it only matches name="", never a
      // method with no name attribute.
      var methodElement = XElement.Parse(definition).Elements("method").FirstOrDefault(m => (string)m.Attribute("name") == (methodSystemName ?? string.Empty));
      head = new ItemReferencePropertyItem
      {
        systemName = itemReferenceSystemName,
        name = null,
        title = null,
        isCategory = true,
        componentId = 50008,
        isDraggable = false,
        items = new VariantListCollection<ItemReferencePropertyItem>()
        {
      },
        type = SmartObjectItemTypes.Form,
        defaultType = SmartObjectItemTypes.Form
      };


      if (methodElement != null)
      {
        XElement returnElement = methodElement.Element("return");
        if (returnElement != null)
        {
          foreach (var value in returnElement.Elements())
          {
            // Each missing attribute reads as an empty string, so later checks test for emptiness
            // rather than null.
            string propName = value.Attribute("name") != null ? value.Attribute("name").Value : string.Empty;
            string propDisplayName = value.Attribute("displayName") != null ? value.Attribute("displayName").Value : string.Empty;
            string soType = value.Attribute("sotype") != null ? value.Attribute("sotype").Value : string.Empty;
            string userSelectionMode = value.Attribute("userSelectionMode") != null ? value.Attribute("userSelectionMode").Value : string.Empty;
            string allowsMultiples = value.Attribute("allowsMultiples") != null ? value.Attribute("allowsMultiples").Value : string.Empty;
            bool allowsMultiplesItems = false;
            if (!string.IsNullOrEmpty(allowsMultiples))
            {
              // TryParse leaves allowsMultiplesItems false when the text is not a valid boolean.
              bool.TryParse(allowsMultiples, out allowsMultiplesItems);
            }
            // Return elements without a name attribute are skipped entirely.
            if (!string.IsNullOrEmpty(propName))
            {
              var propertyType = SmartObjectItemTypesConverter.FromSmartObjectPropertyType(soType);
              // Only names not ending in _Value get their own node; unlike the server path, the
              // _Value_ suffix is not excluded here.
              if (!propName.EndsWith("_Value"))
              {
                field = new ItemReferencePropertyItem
                {
                  systemName = itemReferenceSystemName,
                  name = propDisplayName,
                  componentId = 50008,
                  title = propDisplayName,
                  smartObjectMethod = methodSystemName,
                  smartObjectSystemName = null,
                  smartObjectPropertySystemName = propName,
                  type = propertyType,
                  defaultType = propertyType
                };
                head.items.Add(field);
              }
              if (propertyType == SmartObjectItemTypes.MemoFile)
              {
                // MemoFile properties receive FileName and Content children; PropertyType.Image is
                // passed through for the type argument.
                field.items = CreateFileProperties(propName, propDisplayName, PropertyType.Image, methodSystemName, smoSystemName);
              }
              if (!string.IsNullOrEmpty(userSelectionMode))
              {
                var isUser = string.Equals(userSelectionMode, "PEOPLEONLY", StringComparison.OrdinalIgnoreCase)
                             || string.Equals(userSelectionMode, "0");
                // Visible pickers get name and email resolver children; _Value entries add a
                // display-name child to field as it stands from the earlier element.
                if (!propName.EndsWith("_Value"))
                {
                  field.items.Add(CreateItemProperty(propName, Resources.Property_Name, methodSystemName, smoSystemName, isUser ? "UserFQN" : "GroupFQN"));
                  field.items.Add(CreateItemProperty(propName, Resources.Property_Email, methodSystemName, smoSystemName, isUser ? "UserEmail" : "GroupEmail"));
                }
                else if (propName.EndsWith("_Value"))
                {
                  field.items.Add(CreateItemProperty(propName, Resources.Property_Value, methodSystemName, smoSystemName, isUser ? "UserDisplayName" : "GroupDisplayName"));
                }
              }
            }
          }
        }
      }

      result.update = head;
      return general.SerializeObject(result);
    }

    #endregion

    #region " Item Reference Query Method "

    /// <summary>
    /// Turns a comma-separated list of Parent:Method entries into one node per SmartObject that the
    /// SmartObjectPlugin can resolve. The node carries its display name, method type and service
    /// and object details.
    /// </summary>
    public string EvaluateQueryReferences(ItemReferencePropertyItem sourceItemField)
    {
      head = new ItemReferencePropertyItem
      {
        systemName = null,
        name = null,
        title = null,
        isCategory = true,
        componentId = 50008,
        isDraggable = false,
        items = new VariantListCollection<ItemReferencePropertyItem>(),
        type = SmartObjectItemTypes.Form,
        defaultType = SmartObjectItemTypes.Form
      };

      try
      {
        if (!String.IsNullOrEmpty(sourceItemField.smartObjectSystemName))
        {
          SmartObjectPlugin.SmartObjectPlugin plugin = new SmartObjectPlugin.SmartObjectPlugin();
          // Empty entries are dropped. For example, Orders:GetList,,Customers yields two entries:
          // Orders with method GetList, and Customers with no method.
          var itemReferenceQueries = sourceItemField.smartObjectSystemName.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          SmartObjectItem nSmo = null;
          foreach (String item in itemReferenceQueries)
          {
            nSmo = new SmartObjectItem();
            string[] smoColon = item.Split(':');
            nSmo.parentName = smoColon[0];
            if (smoColon.Length > 1)
            {
              // Only the segment after the first colon is used, so A:B:C sets sysName to B.
              nSmo.sysName = item.Split(':')[1];
            }
            // An empty reply means the reference could not be evaluated, and no node is added for
            // it.
            String jsonSmo = plugin.EvaluateReferenceSmartObject(nSmo);
            if (!String.IsNullOrEmpty(jsonSmo))
            {
              // The reply replaces nSmo, so the node uses the values the plugin returned rather
              // than the parsed input.
              nSmo = JsonConvert.DeserializeObject<SmartObjectItem>(jsonSmo);
              var items = head.items;
              ItemReferencePropertyItem nProp = new ItemReferencePropertyItem
              {
                smartObjectSystemName = nSmo.parentName,
                smartObjectDisplayName = nSmo.smartObjectDisplayName,
                smartObjectMethod = nSmo.sysName,
                smartObjectMethodType = nSmo.smartObjectMethodType,
                serviceTypes = nSmo.serviceTypes,
                objectNames = nSmo.objectNames,
                objectTypes = nSmo.objectTypes,
                title = nSmo.smartObjectDisplayName
              };

              items.Add(nProp);
            }
          }
        }

        result.update = head;
      }
      catch (Exception xce)
      {
        // Any exception ends the whole evaluation, so nodes already added for earlier entries are
        // not returned.
        return exception.BuildErrorFromException(xce);
      }

      return general.SerializeObject(result);
    }

    #endregion

    #region " Utils "

    /// <summary>
    /// Builds a leaf resolver node in which the property name serves as system name, display name
    /// and bound property. resolverType tags which user or group attribute it resolves, such as
    /// UserFQN.
    /// </summary>
    private ItemReferencePropertyItem CreateItemProperty(string propertyName, string title, string methodSystemName, string smoSystemName, string resolverType)
    {
      var prop = new ItemReferencePropertyItem
      {
        systemName = propertyName,
        name = propertyName,
        componentId = 50008,
        title = title,
        smartObjectMethod = methodSystemName,
        smartObjectSystemName = smoSystemName,
        smartObjectPropertySystemName = propertyName,
        type = SmartObjectItemTypes.Form,
        defaultType = SmartObjectItemTypes.Form,
        resolverType = resolverType
      };

      return prop;
    }

    /// <summary>
    /// Returns two leaf nodes bound to propertyName.FileName and propertyName.Content, titled with
    /// the given title plus a space and the resource label. For example, Photo gives Photo.FileName
    /// and Photo.Content.
    /// </summary>
    private VariantListCollection<ItemReferencePropertyItem> CreateFileProperties(string propertyName, string title, PropertyType proptype, string methodSystemName, string smoSystemName)
    {
      var items = new VariantListCollection<ItemReferencePropertyItem>();
      items.Add(new ItemReferencePropertyItem
      {
        systemName = propertyName + ".FileName",
        name = propertyName + ".FileName",
        componentId = 50008,
        title = title + " " + Resources.Property_Name,
        smartObjectMethod = methodSystemName,
        smartObjectSystemName = smoSystemName,
        smartObjectPropertySystemName = propertyName + ".FileName",
        type = SmartObjectItemTypes.Form,
        defaultType = SmartObjectItemTypes.Form
      });
      items.Add(new ItemReferencePropertyItem
      {
        systemName = propertyName + ".Content",
        name = propertyName + ".Content",
        componentId = 50008,
        title = title + " " + Resources.Property_Content,
        smartObjectMethod = methodSystemName,
        smartObjectSystemName = smoSystemName,
        smartObjectPropertySystemName = propertyName + ".Content",
        type = SmartObjectItemTypes.Form,
        defaultType = SmartObjectItemTypes.Form
      });

      return items;
    }

    #endregion
  }
}
