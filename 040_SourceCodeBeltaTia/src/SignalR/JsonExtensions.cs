/*
 * Extension helpers that read and write the objectId, qp and internalId fields of Json.NET
 * objects, and test or convert tokens that hold GUIDs or arrays. SqlRepository's Flatten and
 * Unflatten use them to swap nested objects for GUID references and back.
 */
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using System;
using System.Web;

namespace SourceCode.BeltaTia.SignalR
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Casts the token to string and parses it, so a value that doesn't parse as a GUID gives
        /// null instead of throwing.
        /// </summary>
        public static Guid? GetGuid(this JToken jtoken)
        {
            Guid test;
            if (Guid.TryParse((string)jtoken, out test))
                return test;
            return null;
        }

        /// <summary>
        /// Accepts string tokens holding GUID text and native Guid tokens; every other type,
        /// numbers included, gives false.
        /// </summary>
        public static bool IsGuid(this JToken jtoken)
        {
            if (jtoken.Type == JTokenType.String)
            {
                Guid test;
                if (Guid.TryParse((string)jtoken, out test))
                    return true;
                return false;
            }
            else if (jtoken.Type == JTokenType.Guid)
                return true;
            else
                return false;
        }

        public static bool IsList(this JToken jtoken)
        {
            return jtoken.Type == JTokenType.Array;
        }

        public static JArray GetList(this JToken jtoken)
        {
            // A null token yields a new empty JArray, so callers can iterate without a null check.
            if (jtoken == null)
                return new JArray();
            return jtoken.Value<JArray>();
        }

        public static int? GetInternalId(this JObject jobject)
        {
            var value = jobject["internalId"];
            // Only a JSON integer counts, so a string such as "5" gives null.
            if (value != null && value.Type == JTokenType.Integer)
                return (int)value;
            return null;
        }

        public static Guid? GetId(this JObject jobject)
        {
            var value = jobject["objectId"];
            if (value != null)
            {
                // Unlike GetGuid, a string objectId that isn't GUID text makes Guid.Parse throw
                // FormatException; a missing or other-typed value gives null.
                if (value.Type == JTokenType.Guid)
                    return (Guid)value;
                else if (value.Type == JTokenType.String)
                    return Guid.Parse((string)value);
                else
                    return null;
            }
            return null;
        }

        public static void SetId(this JObject jobject, Guid? value)
        {
            // Passing null stores a JSON null value rather than removing the property.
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
