using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json.Linq;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Web.Api.Workflow.Models;

namespace SourceCode.Web.Api.Workflow.Extensions
{
    /// <summary>
    /// extension methods for <see cref="IDataFields" />.
    /// </summary>
    internal static class DataFieldsExtensions
    {
        /// <summary>
        /// Indicates whether any elements of a sequence satisfies a condition.
        /// </summary>
        /// <param name="dataFields">This <see cref="IDataFields" />.</param>
        /// <param name="predicate">A function to test each element for a condition.</param>
        /// <returns>Returns true if any element passes the test.</returns>
        internal static bool Any(this IDataFields dataFields, Func<IDataField, bool> predicate)
        {
            // A null or empty collection gives false without calling the predicate.
            if (dataFields == null || dataFields.Count < 1)
                return false;

            return dataFields.Cast<IDataField>().Any(predicate);
        }

        /// <summary>
        /// Indicates if <paramref name="dataFields" /> is valid against the <paramref name="schema" />.
        /// </summary>
        /// <param name="dataFields">This <see cref="IDataFields" />.</param>
        /// <param name="schema">The <see cref="List{DataField}" />.</param>
        /// <param name="resultMessage">An error message is populated if the schema is invalid.</param>
        /// <returns>Returns true if valid,false otherwise.</returns>
        internal static bool IsSchemaValid(this JObject dataFields, List<DataField> schema,
            out string resultMessage)
        {
            resultMessage = string.Empty;

            // An empty payload always validates, even when the schema is null.
            if (dataFields == null || dataFields.Count == 0)
                return true;

            // A non-empty payload against a missing or empty schema always fails.
            if (schema == null || !schema.Any())
                return false;

            var mapResult = string.Empty;

            // Fails when any incoming field is not in the schema, or is in it with a JSON type
            // that does not match.
            var result = !dataFields.Properties()
                .Any(dataField =>
                    schema.All(schemaItem => schemaItem.Name != dataField.Name)
                    || schema.Any(schemaItem => schemaItem.Name == dataField.Name && !MapToJTokenType(schemaItem, dataField.Value.Type, out mapResult)));
            // Only the message from the last mapping check that ran is kept.
            resultMessage = mapResult;
            return result;
        }

        /// <summary>
        /// The expected type comes from the runtime type of the field's default value, so a field
        /// with no default value matches nothing except JSON null.
        /// </summary>
        internal static bool MapToJTokenType(DataField dataField, JTokenType type, out string resultMessage)
        {
            resultMessage = string.Empty;

            // Null is accepted for any field type.
            if (type == JTokenType.Null)
                return true;

            var typeName = dataField?.DefaultValue?.GetType().Name;

            if (string.IsNullOrEmpty(typeName))
                return false;

            // Decimal and double fields accept integer JSON as well, for example 5 as well as 5.0.
            if (typeName.Equals(typeof(decimal).Name, StringComparison.InvariantCultureIgnoreCase) ||
                typeName.Equals(typeof(double).Name, StringComparison.InvariantCultureIgnoreCase))
                return type == JTokenType.Float || type == JTokenType.Integer;

            if (typeName.Equals(typeof(short).Name, StringComparison.InvariantCultureIgnoreCase) ||
                typeName.Equals(typeof(int).Name, StringComparison.InvariantCultureIgnoreCase) ||
                typeName.Equals(typeof(long).Name, StringComparison.InvariantCultureIgnoreCase))
                return type == JTokenType.Integer;

            if (typeName.Equals(typeof(DateTime).Name, StringComparison.InvariantCultureIgnoreCase) ||
                typeName.Equals(typeof(TimeSpan).Name, StringComparison.InvariantCultureIgnoreCase))
            {
                var validType = type == JTokenType.Date;
                if (!validType)
                    resultMessage +=
                        " " + "{0} should be in \"yyyy-mm-ddT00:00:00Z\" format.".FormatInvariant(dataField.Name);
                return validType;
            }

            // Other types compare by name, for example a String default value matches
            // JTokenType.String and a Boolean matches JTokenType.Boolean.
            return typeName.Equals(type.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        internal static JObject ToJson(this IEnumerable<DataField> dataFields)
        {
            // Null input gives null, unlike an empty input, which gives an empty object.
            if (dataFields == null)
                return null;

            var result = new JObject();

            foreach (var dataField in dataFields)
                if (dataField.DefaultValue != null)
                    result.Add(dataField.Name, JToken.FromObject(dataField.DefaultValue));

            return result;
        }
    }
}
