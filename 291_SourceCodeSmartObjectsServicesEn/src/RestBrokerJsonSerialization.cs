/*
 * A RestSharp serializer that writes request bodies as JSON through Json.NET and omits members
 * whose value is null. ContentType defaults to application/json. DateFormat, Namespace and
 * RootElement are only stored.
 */
using Newtonsoft.Json;
using RestSharp.Serializers;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    public class RestBrokerJsonSerialization : ISerializer
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves null members out of the output entirely instead of
        /// writing them as null.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Error };

        public RestBrokerJsonSerialization()
        {
            ContentType = "application/json";
        }

        public string ContentType { get; set; }
        public string DateFormat { get; set; }
        public string Namespace { get; set; }
        public string RootElement { get; set; }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, _serializerSettings);
        }
    }
}
