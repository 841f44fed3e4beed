/*
 * Flattens a client-library SmartObject property into a serializable record for one method,
 * marking whether that method requires it and whether it is really a method parameter.
 * GetEnumerable maps a sequence through Convert lazily, so conversion runs only when the caller
 * enumerates; GetInputProperties materializes it with ToArray while its server connection is still
 * open.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Client
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;

    #endregion

    public class SmartProperty
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool IsRequired { get; set; }
        public string Name { get; set; }
        public string PropertyType { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// IsRequired comes from the method's RequiredProperties by name, and Type starts as
        /// "Property". Example: a required input whose metadata display name is "Order ID", also
        /// listed in method.Parameters, converted with showRequired true, yields Type "Parameter"
        /// and DisplayName "Order ID  *".
        /// </summary>
        internal static SmartProperty Convert(SourceCode.SmartObjects.Client.SmartProperty value, SmartMethodBase method, bool showRequired)
        {
            var smartProperty = new SmartProperty
            {
                Name = value.Name,
                DisplayName = value.Metadata.DisplayName,
                Description = value.Metadata.Description,
                PropertyType = value.Type.ToString(),
                Value = value.Value,
                IsRequired = method.RequiredProperties.Contains(value.Name),
                Type = "Property"
            };

            // Check if the input is actually a parameter
            if (method.Parameters.OfType<SmartParameter>().Any(i => i.Name == value.Name))
            {
                smartProperty.Type = "Parameter";
            }

            // Show required properties (optional)
            if (smartProperty.IsRequired && showRequired)
            {
                smartProperty.DisplayName += "  *";
            }

            return smartProperty;
        }

        internal static IEnumerable<SmartProperty> GetEnumerable(IEnumerable<SourceCode.SmartObjects.Client.SmartProperty> values, SmartMethodBase method, bool showRequired)
        {
            foreach (var value in values.EmptyIfNull())
            {
                yield return Convert(value, method, showRequired);
            }
        }
    }
}
