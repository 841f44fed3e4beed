/*
 * A single shared JSON formatter for this assembly. It is created with no logger, and Init
 * supplies one later. Its generic Deserialize returns null when the result is not a T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.Endpoints.Common;

namespace SourceCode.SmartObjects.Services.WebApiSettings
{
    public class WebApiSettingsJsonSerializerEndpointFormatter : JsonSerializerEndpointFormatter
    {
        private WebApiSettingsJsonSerializerEndpointFormatter() : base(false, typeof(WebApiSettingsJsonSerializerEndpointFormatter).Assembly, (ILogger)null, "WebAPISettingsBroker") { }

        public static WebApiSettingsJsonSerializerEndpointFormatter Instance { get; } = new WebApiSettingsJsonSerializerEndpointFormatter();

        public static void Init(ILogger logger)
        {
            Instance.Logger = logger;
        }

        /// <summary>
        /// Declared with new, so it hides the base method. A call made through the base type does
        /// not reach it.
        /// </summary>
        public new T Deserialize<T>(string value) where T : class
        {
            return Deserialize(value, typeof(T)) as T;
        }
    }
}
