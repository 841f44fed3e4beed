/*
 * Execute request that adds input property values and method parameter values to the configured
 * request. The two mapping methods resolve Layout names against the schema to find each name's
 * value type.
 */
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Helpers;
using SourceCode.JsServiceProvider.Host.Properties;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
    public class ExecuteRequestModel : ConfiguredRequestModel
    {

        /// <summary>
        /// The cast cannot fail for instances built here, because the only constructor passes an
        /// ExecuteDefinition into the get-only AuthDefinition.
        /// </summary>
        public ExecuteDefinition ExecuteDefinition => (ExecuteDefinition)AuthDefinition;
        public ExecuteRequestModel(ExecuteDefinition executeDefinition) : base(executeDefinition)
        {
        }

        public List<object> Properties { get; set; } = [];

        public List<object> Parameters { get; set; } = [];

        internal List<(string, ServiceValueTypeModel)> GetMappedInputProperties(IReadOnlyList<ServicePropertyModel>? properties)
        {
            var mappedList = new List<(string, ServiceValueTypeModel)>();

            // Result order follows Layout.Properties, and each type comes from the matching schema
            // entry: layout ["id","name"] yields [("id", type of id), ("name", type of name)]. An
            // empty layout gives an empty list.
            foreach (var propertyName in Layout.Properties!)
            {
                ServicePropertyModel? property = properties?.FirstOrDefault(x => x.SystemName == propertyName);
                // Unlike GetMappedConfiguration, a missing name or a null list throws a plain
                // Exception here.
                if(property is null)
                {
                    throw new Exception(Resources.MissingEntityModelInSchema + ": " + propertyName);
                }
                mappedList.Add((property.SystemName!, property.Type));

            }

            return mappedList;
        }
        internal List<(string, ServiceValueTypeModel)> GetMappedMethodParameters(IReadOnlyList<ServiceParameterModel>? parameters)
        {
            var mappedList = new List<(string, ServiceValueTypeModel)>();

            // Follows the same rules as the property mapping, but matches against
            // Layout.Parameters and the method's parameter schema.
            foreach (var parameterName in Layout.Parameters!)
            {
                ServiceParameterModel? property = parameters?.FirstOrDefault(x => x.SystemName == parameterName);
                if (property is null)
                {
                    throw new Exception(Resources.MissingEntityModelInSchema + ": " + parameterName);
                }
                mappedList.Add((property.SystemName!, property.Type));
            }

            return mappedList;
        }
    }
}
