/*
 * Turns a list of K2 fields into SmartObject service properties. For each field it picks a type
 * key, locates the matching property builder, and keeps the built property only if no earlier one
 * has the same name. The operation context and service settings given at construction are handed
 * to every builder locator.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SProperty = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
  internal class FieldServicePropertyFactory : IFactory<IList<SProperty>>
  {
    private IOperationContext _operationContext;
    private IList<IK2Field> _k2Fields;
    private Configuration _serviceSettings;

    internal FieldServicePropertyFactory(IOperationContext operationContext, IList<IK2Field> k2Fields, Configuration serviceSettings)
    {
      _operationContext = operationContext;
      _k2Fields = k2Fields;
      _serviceSettings = serviceSettings;
    }

    public IList<SProperty> Create()
    {
      IList<SProperty> serviceProperties = new List<SProperty>();
      foreach (IK2Field field in _k2Fields)
      {
        string listType;
        field.TryGetProperty<bool>(K2Fields.ServiceDefinedField, out var value);
        field.TryGetProperty<string>(K2Fields.OriginalTypeAsString, out var typeAsString);
        // A service-defined field with a non-empty OriginalTypeAsString is keyed by that original
        // type. Any other field is keyed by its SharePoint TypeAsString, so a service-defined
        // field whose original type is blank still uses the SharePoint type.
        listType = value && !string.IsNullOrEmpty(typeAsString) ? field.GetProperty<string>(K2Fields.OriginalTypeAsString) : field.GetProperty<string>(SharePointField.TypeAsString);
        var locator = new FieldServicePropertyBuilderLocator(_operationContext, field, _serviceSettings);
        var serviceProperty = locator.Locate<IServicePropertyBuilder<SProperty>>(listType).Create();
        // On duplicate names the first property built wins, so the output follows the input order
        // of first occurrences.
        if (!serviceProperties.PropertyExists(serviceProperty.Name))
        {
          serviceProperties.Add(serviceProperty);
        }
      }
      return serviceProperties;
    }
  }
}
