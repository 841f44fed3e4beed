/*
 * Extension methods that build ServiceObject definitions from .NET types and move values between
 * ServiceObject properties and .NET objects through an IEndpointFormatter. AddProperty and
 * GetUniqueMethodName shape the definition, and both run names through SystemName first, so that
 * later lookups use the same form. GetDeserializedInstance builds a .NET value from property
 * values. Complex types are created and filled member by member from the first method's input
 * properties, and other types are read from the ItemValue property. PopulateReturnParameters works
 * the other way, writing return-parameter values back into properties. Both depend on Methods[0],
 * so the object needs at least one method.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
  public static class ServiceObjectExtensions
  {
    #region Methods

    /// <summary>
    /// If a property with the SystemName form of name already exists, it is returned unchanged, and
    /// this call's displayName and type are ignored. An empty displayName is rejected like a null
    /// one.
    /// </summary>
    public static Property AddProperty(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, Type type, String name, String displayName)
    {
      if (serviceObject == null) throw new ArgumentNullException("serviceObject");
      if (endpointFormatter == null) throw new ArgumentNullException("endpointFormatter");
      if (type == null) throw new ArgumentNullException("type");
      if (name == null) throw new ArgumentNullException("name");
      if (String.IsNullOrEmpty(displayName)) throw new ArgumentNullException("displayName");
      // A void type produces no property, so callers get null here instead of a Property.
      if (type == typeof(void)) return null;

      var underlyingType = type.GetUnderlyingType();
      var newName = name.SystemName();

      //Avoid adding duplicate properties.
      if (!serviceObject.Properties.Contains(newName))
      {
        var property = new Property
        {
          Name = newName,
          MetaData =
          {
            DisplayName = displayName
          },
          Type = underlyingType.GetServiceSDKType(),
          SoType = underlyingType.GetSoType()
        };

        // Records underlyingType on the new property through the formatter, next to the SDK and SO
        // types derived from the same type.
        property.AddResolvedType(endpointFormatter, underlyingType);

        serviceObject.Properties.Create(property);
      }
      //Return the existing property
      return serviceObject.Properties[newName];
    }

    public static void AddResolvedType(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, Type type)
    {
      serviceObject.MetaData.AddResolvedType(endpointFormatter, type);
    }

    public static object GetDeserializedInstance(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, Type serializeType)
    {
      if (serviceObject == null) throw new ArgumentNullException("serviceObject");
      if (endpointFormatter == null) throw new ArgumentNullException("endpointFormatter");
      if (serializeType == null) throw new ArgumentNullException("serializeType");

      // Only types that are not simple, not enum and have properties according to the formatter
      // are instantiated and filled. Anything else, such as an int or an enum, is read as one
      // value from the ItemValue property.
      if (!serializeType.IsSimpleType() && !serializeType.IsEnum && serializeType.HasProperties(endpointFormatter))
      {
        var serializeTypeInstance = serializeType.CreateInstance();
        return serviceObject.GetDeserializedInstance(endpointFormatter, serializeTypeInstance);
      }

      var value = serviceObject.GetProperty(EndpointPropertyType.ItemValue).GetFormattedValue();

      return serializeType.GetDeserializedItem(endpointFormatter, value);
    }

    public static object GetDeserializedInstance(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, object instance)
    {
      if (serviceObject == null) throw new ArgumentNullException("serviceObject");
      if (endpointFormatter == null) throw new ArgumentNullException("endpointFormatter");
      if (instance == null) throw new ArgumentNullException("instance");

      // Only the first method's input properties drive the filling. Properties with no member
      // name, or with a name that matches no public property of the instance's type, are skipped.
      var method = serviceObject.Methods[0];
      var type = instance.GetType();

      foreach (var inputProperty in method.InputProperties)
      {
        var property = serviceObject.Properties[inputProperty];
        var propertyInfoName = property.GetPropertyInfoName();

        if (String.IsNullOrEmpty(propertyInfoName)) continue;

        var propertyInfo = type.GetProperty(propertyInfoName);
        if (propertyInfo == null) continue;

        var value = propertyInfo.PropertyType.GetUnderlyingType().GetDeserializedItem(endpointFormatter, property.GetFormattedValue());

        // A null result leaves the member's existing value in the instance as it is.
        if (value != null)
        {
          propertyInfo.SetValue(instance, value, null);
        }
      }

      return instance;
    }

    public static Property GetProperty(this ServiceObject serviceObject, EndpointPropertyType endpointPropertyType)
    {
      // Returns the first property whose endpoint type matches, or null when none does.
      return serviceObject.Properties.OfType<Property>().Where(i => i.GetEndpointPropertyType() == endpointPropertyType).FirstOrDefault();
    }

    public static Type GetResolvedType(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter)
    {
      return serviceObject.MetaData.GetResolvedType(endpointFormatter);
    }

    public static String GetTypeName(this ServiceObject serviceObject)
    {
      return (String)serviceObject.MetaData.ServiceProperties["typeFullName"];
    }

    public static String GetUniqueMethodName(this ServiceObject serviceObject, string name)
    {
      name = name.SystemName();

      var i = 1;
      var newName = name;
      // Names are compared case-insensitively, and the counter is appended to the base name. With
      // existing methods "Get" and "get1", the input "Get" is taken, "Get1" clashes with "get1",
      // and "Get2" is returned.
      while (serviceObject.Methods.OfType<Method>().Any(i1 => (String.Compare(i1.Name, newName, true) == 0)))
      {
        newName = String.Format("{0}{1}", name, i);
        i++;
      }
      return newName;
    }

    public static void PopulateReturnParameters(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, System.Reflection.MethodInfo methodInfo, Object[] dotNetMethodParameters, bool isSerialized)
    {
      // dotNetMethodParameters is indexed in step with these parameters. Properties are looked up
      // by the raw parameter name, without SystemName.
      var methodParameters = methodInfo.GetParameters().ToList();
      for (var i = 0; i < methodParameters.Count; i++)
      {
        var parameter = methodParameters[i];
        if (parameter.IsReturnProperty())
        {
          var type = parameter.ParameterType.GetUnderlyingType();
          var value = dotNetMethodParameters[i];
          var property = serviceObject.Properties[parameter.Name];

          if (isSerialized)
          {
            // In serialized mode, a null value leaves the property's current value in place.
            if (value != null)
            {
              property.Value = type.GetSerializedItem(endpointFormatter, value);
            }
          }
          else
          {
            serviceObject.Methods[0].PopulatePropertyValues(endpointFormatter, property, value);
          }
        }
      }
    }

    #endregion Methods
  }
}
