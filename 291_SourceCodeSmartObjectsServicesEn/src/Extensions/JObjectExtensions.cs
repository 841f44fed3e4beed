/*
 * Reads an optional property from a JSON object, checks the token's JSON type, and hands the token
 * to a callback that applies it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class JObjectExtensions
  {
    public static void SetFromProperty(this JObject obj, string propertyName, JTokenType propertyType, Action<JToken> action)
    {
      if (obj == default(JObject))
      {
        throw new ArgumentNullException(nameof(obj));
      }

      if (string.IsNullOrWhiteSpace(propertyName))
      {
        throw new ArgumentNullException(nameof(propertyName));
      }

      if (action == default(Action<JToken>))
      {
        throw new ArgumentNullException(nameof(action));
      }

      // A missing property is not an error; the callback is simply not called.
      if (!obj.TryGetValue(propertyName, out var value))
      {
        return;
      }

      // Passing JTokenType.Undefined skips the type check. Otherwise a mismatch, such as a string
      // where an object is expected, raises a descriptor exception naming the property.
      if (propertyType != JTokenType.Undefined && value.Type != propertyType)
      {
        throw new ServiceDescriptorException(Resources.Exception_UnexpectedPropertyInDescriptor + propertyName);
      }

      action(value);
    }
  }
}
