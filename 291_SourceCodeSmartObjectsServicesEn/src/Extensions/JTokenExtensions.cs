/*
 * Turns a JSON token into a string encoded for an XML attribute. A null token or a blank value
 * gives the default instead.
 */
using Newtonsoft.Json.Linq;
using System.Web.Security.AntiXss;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  internal static class JTokenExtensions
  {
    public static string ToSafeString(this JToken token) => ToSafeString(token, string.Empty);

    public static string ToSafeString(this JToken token, string defaultValue)
    {
      // The default is returned as given and is not encoded.
      if (token == null || string.IsNullOrWhiteSpace(token.Value<string>()))
      {
        return defaultValue;
      }

      return AntiXssEncoder.XmlAttributeEncode(token.Value<string>());
    }
  }
}
