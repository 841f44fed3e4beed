/*
 * Helpers over SmartObject service methods. Two classify a method, one by name prefix and one by a
 * stored endpoint method type. The other two attach return properties to a method. A return
 * property is always looked up on, or created in, the method's owning service object before being
 * added to the method's returns. That object's property collection is the state these helpers
 * share.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class MethodExtensions
  {
    /// <summary>
    /// Name prefixes matched case-insensitively at the start of a method name, so a name such as
    /// ListToSerializedItemOrders matches.
    /// </summary>
    private static readonly string[] _serializeToMethods = { "ReadToSerializedItem", "ListToSerializedItem" };

    public static bool IsToSerializedItem(this Method method)
    {
      if (method == default(Method))
      {
        throw new ArgumentNullException(nameof(method));
      }

      return _serializeToMethods.Any(m => method.Name.StartsWith(m, StringComparison.OrdinalIgnoreCase));
    }

    public static bool IsReadItem(this Method method)
    {
      if (method == default(Method))
      {
        throw new ArgumentNullException(nameof(method));
      }

      // Starting value only; TryParse writes the parsed result back into this same variable.
      var methodType = RestEndpointMethodType.Method;

      // A method without the endpointMethodType service property is never a read-item method.
      if (!method.MetaData.ServiceProperties.Contains("endpointMethodType"))
      {
        return false;
      }

      var serviceProperty = method.MetaData.ServiceProperties["endpointMethodType"] as string;
      // A non-string value becomes null through the as cast. The method counts as a read item only
      // when parsing succeeds and yields ReadItem.
      return methodType.TryParse(serviceProperty, out methodType) && methodType == RestEndpointMethodType.ReadItem;
    }

    public static void AddReturnFileProperty(this Method method, Endpoints.Common.IEndpointFormatter endpointFormatter, System.Reflection.ParameterInfo returnParameter)
    {
      if (method == default(Method))
      {
        throw new ArgumentNullException(nameof(method));
      }

      if (endpointFormatter == default(Endpoints.Common.IEndpointFormatter))
      {
        throw new ArgumentNullException(nameof(endpointFormatter));
      }

      if (returnParameter == default(System.Reflection.ParameterInfo))
      {
        throw new ArgumentNullException(nameof(returnParameter));
      }

      // A return parameter with no name takes the display name "file".
      var displayName = returnParameter.Name ?? "file";

      var serviceObject = method.GetServiceObject();

      // The system name derived from the display name is the key looked up on the service object.
      var resultPropertyName = Endpoints.Common.FormatText.SystemName(displayName);
      Property resultProperty;
      // When absent, a new file property is created, its type is resolved through the formatter
      // from the parameter's type, and it is registered on the service object before use.
      if (!serviceObject.Properties.Contains(resultPropertyName))
      {
        resultProperty = new FileProperty
        {
          Name = resultPropertyName,
          MetaData = { DisplayName = displayName },
          SoType = ServiceSDK.Types.SoType.File
        };
        resultProperty.AddResolvedType(endpointFormatter, returnParameter.ParameterType);
        serviceObject.Properties.Create(resultProperty);
      }
      else
      {
        // An existing property with that name must already be a file property; otherwise the call
        // throws instead of reusing it.
        if (!(serviceObject.Properties[resultPropertyName] is FileProperty))
        {
          throw new Exceptions.RestBrokerException($"{Resources.Error_ExpectedFilePropertyIsNotAFile} '{resultPropertyName}'");
        }

        resultProperty = serviceObject.Properties[resultPropertyName];
      }
      
      // Adds the property to the method's returns only if no return of that name exists, so
      // repeating the call for the same parameter changes nothing.
      if (resultProperty != default(Property) && !method.ReturnProperties.Contains(resultProperty.Name))
      {
        method.ReturnProperties.Add(resultProperty);
      }
    }

    /// <summary>
    /// Uses false for includeListMethods, so this overload adds nothing to the returns of List
    /// methods.
    /// </summary>
    public static void AddReturnProperty(this Method method, Endpoints.Common.IEndpointFormatter endpointFormatter, string name, Type type) => method.AddReturnProperty(endpointFormatter, name, type, false);

    public static void AddReturnProperty(this Method method, Endpoints.Common.IEndpointFormatter endpointFormatter, string name, Type type, bool includeListMethods)
    {
      if (method == default(Method))
      {
        throw new ArgumentNullException(nameof(method));
      }

      if (type == default(Type))
      {
        throw new ArgumentNullException(nameof(type));
      }

      var typeProvider = method.GetServiceObject();
      // Looks up by exact name; a new property is created only when no property matches.
      var resultProperty = typeProvider.Properties.FirstOrDefault(p => p.Name == name);
      if (resultProperty == default(Property))
      {
        // The new property's name and display name come from the method's unique-name helpers. It
        // is then added through the formatter, and its SmartObject type is set from the CLR type.
        var uniqueName = method.GetUniquePropertyName(name);
        var uniqueDisplayName = method.GetUniqueParameterDisplayName(name);
        resultProperty = typeProvider.AddProperty(endpointFormatter, type, uniqueName, uniqueDisplayName);
        resultProperty.SoType = type.GetSoType();
      }

      // List methods get the property only when includeListMethods is true, while every other
      // method type always gets it. This path does not check whether the property is already among
      // the returns.
      if (includeListMethods || method.Type != ServiceSDK.Types.MethodType.List)
      {
        method.ReturnProperties.Add(resultProperty);
      }
    }
  }
}
