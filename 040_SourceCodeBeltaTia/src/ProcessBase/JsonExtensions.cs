/*
 * Extension helpers that read and write fields of Newtonsoft JSON tokens: GUID detection and
 * parsing, arrays, and the internalId, objectId and qp properties.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SourceCode.BeltaTia.ProcessBase
{
    public static class JsonExtensions
    {
        public static Guid? GetGuid(this JToken jtoken)
        {
            Guid tempGuid;
            // A string that does not parse as a GUID gives null instead of throwing.
            if (Guid.TryParse((string)jtoken, out tempGuid))
            {
                return tempGuid;
            }

            return null;
        }

        public static bool IsGuid(this JToken jtoken)
        {
            // A string token counts only if its text parses as a GUID; a token already typed Guid
            // counts too, and every other type gives false.
            if (jtoken.Type == JTokenType.String)
            {
                Guid tempGuid;
                if (Guid.TryParse((string)jtoken, out tempGuid))
                {
                    return true;
                }

                return false;
            }

            if (jtoken.Type == JTokenType.Guid)
            {
                return true;
            }

            return false;
        }

        public static bool IsList(this JToken jtoken)
        {
            return jtoken.Type == JTokenType.Array;
        }

        public static JArray GetList(this JToken jtoken)
        {
            // A missing token gives a new empty array, so callers can iterate without a null
            // check.
            if (jtoken == null)
            {
                return new JArray();
            }

            return jtoken.Value<JArray>();
        }

        public static int? GetInternalId(this JObject jobject)
        {
            JToken internalIdToken = jobject["internalId"];

            // Only integer tokens count; a missing property, or one holding a string such as "5",
            // gives null.
            if (internalIdToken != null && internalIdToken.Type == JTokenType.Integer)
            {
                return (int)internalIdToken;
            }

            return null;
        }

        public static Guid? GetId(this JObject jobject)
        {
            JToken idToken = jobject["objectId"];

            if (idToken != null)
            {
                if (idToken.Type == JTokenType.Guid)
                {
                    return (Guid)idToken;
                }

                // A string that is not a GUID throws FormatException from Guid.Parse, unlike
                // GetGuid, which returns null.
                if (idToken.Type == JTokenType.String)
                {
                    return Guid.Parse((string)idToken);
                }

                return null;
            }

            return null;
        }

        public static void SetId(this JObject jobject, Guid? value)
        {
            // Passing null stores a JSON null under objectId instead of removing the property.
            jobject["objectId"] = value;
        }

        public static string GetString(this JObject jobject, string propertyName)
        {
            return (string)jobject[propertyName];
        }

        public static string GetQP(this JObject jobject)
        {
            return (string)jobject["qp"];
        }

        public static void SetQP(this JObject jobject, string value)
        {
            jobject["qp"] = value;
        }
    }
}
