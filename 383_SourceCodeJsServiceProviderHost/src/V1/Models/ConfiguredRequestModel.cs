/*
 * Base for requests that carry an auth definition, a Layout and configuration values.
 * GetMappedConfiguration resolves the layout's configuration names against a service's
 * configuration schema.
 */
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Helpers;
using SourceCode.JsServiceProvider.Host.Properties;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class ConfiguredRequestModel : IConfiguredRequestModel
    {
        public ConfiguredRequestModel(IAuthenticatedRequest authDefinition)
        {
            AuthDefinition = authDefinition;
        }

        public IAuthenticatedRequest AuthDefinition { get; }

        public Layout Layout { get; set; } = new Layout();

        public List<object> Configuration { get; set; } = [];

        internal List<(string, ServiceValueTypeModel)> GetMappedConfiguration(IReadOnlyList<ServiceConfigurationModel>? serviceConfiguration)
        {
            var mappedList = new List<(string, ServiceValueTypeModel)>();

            // Output order follows Layout.Configuration: layout ["b","a"] gives
            // [("b",String),("a",String)]. An empty layout returns an empty list even when
            // serviceConfiguration is null.
            foreach (var configurationName in Layout.Configuration!)
            {
                ServiceConfigurationModel? serviceConfig = serviceConfiguration?.FirstOrDefault(x => x.SystemName == configurationName);
                // A name missing from the schema, or a null schema, stops the whole mapping with
                // InvalidOperationException.
                if(serviceConfig is null)
                {
                    throw new InvalidOperationException(Resources.MissingEntityModelInSchema + ": " + configurationName);
                }
                // Every configuration value is typed String, whatever the schema entry holds.
                mappedList.Add((serviceConfig.SystemName!, ServiceValueTypeModel.String));

            }

            return mappedList;
        }
    }
}
