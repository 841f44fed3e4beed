/*
 * Moves data between SmartObject methods and Exchange Web Services items. It turns method inputs
 * into EWS search filters, lists the EWS property definitions to load for the return properties,
 * and copies loaded item values into rows of a result table. Every lookup goes through a shared
 * static map table under a key made of the service object's map prefix plus the SmartObject
 * property name. That keeps same-named properties of different objects apart. Enum values also get
 * a display text from the injected description helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal class Mapper
    {
        /// <summary>
        /// Static, so all Mapper instances share one table, separate from the one MGMapper holds.
        /// </summary>
        private static readonly PropertyMapTable _propertyMapTable = new PropertyMapTable();
        private readonly IEnumDescriptionHelper _enumDescriptionHelper;

        internal Mapper(IEnumDescriptionHelper enumDescriptionHelper)
        {
            _enumDescriptionHelper = enumDescriptionHelper;
        }

        internal PropertyMapTable PropertyMap => _propertyMapTable;

        /// <summary>
        /// Mapper Prefix is used to uniquely identify properties of differents service object. 
        /// For example Task and Appointment Subject properties input/return are prefixed with those ServiceObject names "Task" and "Appointment".
        /// This is required as only one Activesync connection can be used to get properties of both service object in one service instance.
        /// </summary>
        /// <param name="servicObject">ServiceObject Reference</param>
        /// <returns>Unique Prefix</returns>
        internal string GetMapperPrefix(ServiceSDK.Objects.ServiceObject servicObject)
        {
            Requires.NotNull(servicObject, "servicObject");
            // Falls back to the service object's name when no MapPrefix metadata is set.
            return servicObject.MetaData.HasValue(Constants.Attributes.MapPrefix) ? servicObject.MetaData.GetValue<string>(Constants.Attributes.MapPrefix) : servicObject.Name;
        }

        /// <summary>
        /// Maps ServiceObject method input properties to SearchFilters. ActiveSyc doesn't support property specific query. 
        /// In case no matching input property map is found, that property is skipped.
        /// </summary>
        /// <param name="method">Method where input parameters reside</param>
        /// <returns>List of valid searchfilters out of input parameters</returns>
        internal List<SearchFilter> GetInputFilters(ServiceSDK.Objects.Method method)
        {
            Requires.NotNull(method, "method");

            // An empty list comes back when there are no inputs, yet null when inputs exist but
            // none yields a filter.
            if (!method.InputProperties.Any())
            {
                return Enumerable.Empty<SearchFilter>().ToList();
            }

            List<SearchFilter> inputsFilterList = null;
            string prefix = GetMapperPrefix(method.Parent.Parent);
            foreach (string inputPropName in method.InputProperties)
            {
                // Container filters are not supported
                // Range filters not supported
                PropertyMapInfo propInfo;
                object value = null;
                var smo = method?.Parent?.Parent;
                try
                {
                    // Inputs whose lookup or formatting throws ArgumentOutOfRangeException are
                    // skipped. The formatted result itself is not used beyond that check.
                    smo?.Properties?[inputPropName]?.FormatValue();
                }
                catch (ArgumentOutOfRangeException)
                {
                    continue;
                }

                if (smo == null || !ServiceSDK.Objects.PropertyValueExtensions.TryGetPropertyValue(smo, inputPropName, out value) || !PropertyMap.TryGetValue(prefix + inputPropName, out propInfo))
                {
                    continue;
                }

                // The map entry's filter factory builds the filter, by default an IsEqualTo on the
                // raw input value. A null result drops the input.
                var filter = propInfo.GetFilter(value);

                if (filter == null)
                {
                    continue;
                }

                if (inputsFilterList == null)
                {
                    inputsFilterList = new List<SearchFilter>();
                }

                inputsFilterList.Add(filter);
            }

            return inputsFilterList;
        }

        internal List<PropertyDefinitionBase> GetReturnPropertyDefinitions(ServiceSDK.Objects.Method method)
        {
            // Keys are the prefix plus the return property name. The result is null, not empty,
            // when no return property has a map entry.
            var methodName = GetMapperPrefix(method.Parent.Parent);
            List<PropertyDefinitionBase> returnProperties = null;

            foreach (var returnProp in method.ReturnProperties)
            {
                PropertyMapInfo mapInfo;
                if (!PropertyMap.TryGetValue(methodName + returnProp, out mapInfo))
                {
                    continue;
                }

                if (returnProperties == null)
                {
                    returnProperties = new List<PropertyDefinitionBase>();
                }

                returnProperties.Add(mapInfo.PropertyDefinition);
            }

            return returnProperties;
        }

        internal void BindObjectsToReturns(DataTable resultTable, ServiceSDK.Objects.Method method, IEnumerable<ServiceObject> sourceObjects)
        {
            Requires.NotNull(method, "method");
            // Avoids enumerating the source twice when it is not already a list.
            var objects = sourceObjects as IList<ServiceObject> ?? sourceObjects.ToList();
            if (!method.ReturnProperties.Any() || !objects.Any() || resultTable == null)
            {
                return;
            }

            foreach (var outlookObject in objects)
            {
                BindObjectToReturns(resultTable, method, outlookObject);
            }
        }

        internal void BindObjectToReturns(DataTable resultTable, ServiceSDK.Objects.Method method, ServiceObject sourceObject)
        {
            Requires.NotNull(method, "method");
            string prefix;

            if (!method.ReturnProperties.Any() || sourceObject == null || resultTable == null)
            {
                return;
            }

            // One row per item is created, and it is added after the loop even if no column was
            // set.
            DataRow row = resultTable.NewRow();
            prefix = GetMapperPrefix(method.Parent.Parent);
            foreach (var propName in method.ReturnProperties)
            {
                PropertyMapInfo mapInfo;
                object value;
                // A column is filled only when the property has a map entry and TryGetProperty
                // yields a value; otherwise it stays unset.
                if (PropertyMap.TryGetValue(prefix + propName, out mapInfo) && sourceObject.TryGetProperty(mapInfo.PropertyDefinition, out value))
                {
                    // The stored value is the map entry's conversion of the raw EWS value.
                    row.SetValue(propName, mapInfo.GetValue(value));

                    if (mapInfo.PropertyDefinition.Type.IsEnum)
                    {
                        var displayKey = propName + Constants.ServiceProps.PropDisplayName;
                        // The description uses the raw value, not the converted one, and is
                        // written to the propName-plus-suffix display column.
                        row.SetValue(displayKey, _enumDescriptionHelper.GetDescription((Enum)value));
                    }
                }
            }

            resultTable.Rows.Add(row);
        }
    }
}
