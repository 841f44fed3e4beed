/*
 * Reads SmartObject execution inputs for the Salesforce service objects and serialises them into a
 * JSON request body. Enum-based lookups find the property whose service metadata holds the enum
 * type name as key and the member name as value, both upper-cased. That is the form
 * MetaDataExtensions.AddEnumServiceElement stores. SerializeToJson walks every input property and
 * writes string values, reshaping Yes/No, date and file inputs as described below.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;
using SourceCode.SmartObjects.Services.Helpers.Execute;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class ExecuteHelperExtensions
    {
        #region Internal Methods

        internal static string GetIdPropertyName(this ExecuteHelper executeHelper)
        {
            executeHelper.ThrowIfNull("executeClient");
            // The id property is the one tagged with sobjectfieldtype "id" in its metadata; when
            // none is tagged, the name "Id" is assumed.
            var idProperty = executeHelper.GetPropertiesForServiceProperty<IProperty>("sobjectfieldtype", "id").FirstOrDefault();

            if (idProperty != null)
            {
                return idProperty.Name;
            }
            else
            {
                // If the Name of the ID property isn't Id, this will fail.
                return "Id";
            }
        }

        internal static T GetInputValue<T>(this ExecuteHelper executeHelper, SObjectServiceObject.PropertyType salesforcePropertyType)
        {
            executeHelper.ThrowIfNull("executeClient");
            // A property that is not part of the call returns default(T), so strings come back
            // null and bools false.
            var inputProperty = executeHelper.GetPropertyOnSalesforcePropertyType<InputProperty>(salesforcePropertyType);
            if (inputProperty == null)
            {
                return default(T);
            }
            else
            {
                return inputProperty.GetConvertedValue<T>();
            }
        }

        internal static T GetPropertyOnSalesforcePropertyType<T>(this ExecuteHelper executeHelper, SObjectServiceObject.PropertyType salesforcePropertyType)
            where T : IProperty
        {
            executeHelper.ThrowIfNull("executeClient");
            // PropertyType.MergeId1, for example, is looked up with key "PROPERTYTYPE" and value
            // "MERGEID1".
            return executeHelper.GetPropertiesForServiceProperty<T>(salesforcePropertyType.GetType().Name.ToUpperInvariant(), salesforcePropertyType.ToString().ToUpperInvariant()).FirstOrDefault();
        }

        internal static string SerializeToJson(this ExecuteHelper executeHelper)
        {
            executeHelper.ThrowIfNull("executeClient");

            // Build the JSON object from the ExecuteClient's input properties.
            var jObject = new JObject();

            // Null inputs are left out of the object, so only supplied fields are sent. File
            // inputs are written from their Content and skipped when it is null.
            foreach (InputProperty p in executeHelper.InputProperties)
            {
                if (p.Value == null)
                {
                    continue;
                }

                if (p.Property is FileProperty)
                {
                    var fileProperty = p.Property as FileProperty;
                    if (fileProperty.Content == null)
                    {
                        continue;
                    }

                    jObject.Add(p.Name, fileProperty.Content);
                }
                else if (p.SoType == SoType.YesNo)
                {
                    // A bool's "True" or "False" is written as the lower-case string "true" or
                    // "false", not as a JSON boolean.
                    jObject.Add(p.Name, p.Value.ToString().ToLower());
                }
                else if (p.SoType == SoType.Date)
                {
                    // An empty date is written as JSON null. Any other text is parsed with the
                    // current culture and sent as yyyy-MM-dd, and text that fails to parse throws
                    // with the invalid date message.
                    if (p.Value.ToString() == string.Empty)
                    {
                        jObject.Add(p.Name, null);
                    }
                    else
                    {
                        DateTime time;
                        if (!DateTime.TryParse(p.Value.ToString(), out time))
                        {
                            throw new Exception(Resources.ErrorInvalidDate);
                        }

                        jObject.Add(p.Name, time.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    jObject.Add(p.Name, p.Value.ToString());
                }
            }

            return jObject.ToString(Formatting.None);
        }
        #endregion
    }
}
