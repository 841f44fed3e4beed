/*
 * Converts SmartObject service properties into a result DataTable, name-to-value dictionaries, and
 * RuntimeField collections built from each property's service metadata. GetSearchFields filters
 * properties by value, type and metadata flags, then builds one RuntimeField per field type.
 * Number fields go through getNumberField for range checks. ParseLookupField fills a result row's
 * lookup columns in one of two formats. All methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SharePoint.Client;
using P = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Common
{
    public class RuntimeHelper
    {
        /// <summary>
        /// Adds one column per return property from its ToColumn, in input order. Double columns
        /// are switched to Decimal before being added. Two properties with the same name make
        /// Columns.Add throw DuplicateNameException.
        /// </summary>
        public static DataTable instantiateResultTable(P.Property[] returns)
        {
            DataTable NewTable = new DataTable("ResultTable");

            IEnumerable<string> propNames = returns.Select(input => input.Name);

            foreach (var prop in returns)
            {
                if (propNames.Contains(prop.Name))
                {
                    var column = prop.ToColumn;
                    if (column.DataType == typeof(Double))
                    {
                        column.DataType = typeof(Decimal);
                    }
                    NewTable.Columns.Add(column);
                }
            }
            return NewTable;
        }

        public static Dictionary<string, string> GetSearchProperties(P.Property[] inputs)
        {
            // Includes only properties that are not cleared and have a value, keyed by name with
            // the value's ToString. Two properties with the same name make Dictionary.Add throw
            // ArgumentException.
            Dictionary<string, string> searchFields = new Dictionary<string, string>();

            foreach (Property prop in inputs)
            {
                if (!prop.IsClear && prop.Value != null)
                {
                    searchFields.Add(prop.Name, prop.Value.ToString());
                }
            }
            return searchFields;
        }

        public static RuntimeField[] GetSearchFields(P.Property[] inputs)
        {
            List<RuntimeField> searchFields = new List<RuntimeField>();

            foreach (var prop in inputs)
            {
                object propValue = prop.Value;
                bool internalUse = false;
                bool hasSourceField = false;

                // InternalUse is read only when present, and must then be a boxed bool for the
                // cast to succeed.
                if (prop.MetaData.ServiceProperties.Contains("InternalUse"))
                {
                    internalUse = (bool)prop.MetaData.ServiceProperties["InternalUse"];
                }
                // Skips a property that has no value and is not cleared, a Direction property, or
                // one flagged for internal use. A cleared property with a null value still passes,
                // so it is sent with a null value.
                if ((propValue == null && !prop.IsClear) || prop.SoType == SoType.Direction || internalUse) continue;

                // Hyperlink values are sent as "link, display", and either part equal to "scnull"
                // (any case) becomes empty. Link "scnull" with Display "Home" gives ", Home".
                if (prop.SoType == SoType.Hyperlink)
                {
                    HyperlinkProperty p = prop as HyperlinkProperty;
                    propValue = (p.Link.Equals("scnull", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : p.Link) + ", " + (p.Display.Equals("scnull", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : p.Display);
                }

                // Only properties whose hassourcefield metadata parses as true are added. A false
                // or unparseable value drops the property without error.
                if (prop.MetaData.ServiceProperties["hassourcefield"] != null)
                {
                    if (bool.TryParse(prop.MetaData.ServiceProperties["hassourcefield"].ToString(), out hasSourceField))
                    {
                        if (hasSourceField)
                        {
                            // readonly and hidden must be present as boxed bools, or the unboxing
                            // casts throw. The field type comes from SPField.Type, falling back to
                            // typeasstring.
                            bool readOnly = (bool)prop.MetaData.ServiceProperties["readonly"];
                            bool hidden = (bool)prop.MetaData.ServiceProperties["hidden"];
                            string typeAsString = (prop.MetaData.ServiceProperties["SPField.Type"] ?? prop.MetaData.ServiceProperties["typeasstring"]).ToString();
                            // The type string is matched case-sensitively. BusinessData passes
                            // relatedfieldinternalname and both taxonomy types pass termstoreid as
                            // the last argument. Number is built and range-checked by
                            // getNumberField, and every other type passes "".
                            switch (typeAsString)
                            {
                                case "BusinessData":
                                    searchFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue,
                                                                      prop.MetaData.ServiceProperties["relatedfieldinternalname"].ToString()));
                                    break;
                                case "Number":
                                    searchFields.Add(getNumberField(propValue, prop, readOnly, hidden, typeAsString));
                                    break;
                                case "TaxonomyFieldType":
                                case "TaxonomyFieldTypeMulti":
                                    searchFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, prop.MetaData.ServiceProperties["termstoreid"].ToString()));
                                    break;
                                default:
                                    searchFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, ""));
                                    break;
                            }

                        }
                    }
                }

            }
            return searchFields.ToArray();
        }

        /// <summary>
        /// Initializes the new Datarow, with the appropriate values if the row is from a view otherwise with an id;value combination.
        /// </summary>
        /// <param name="parse">If <value>True</value> from a view, otherwise from a list.</param>
        /// <param name="newRow">The new row to be initialized.</param>
        /// <param name="propName">Name of the property.</param>
        /// <param name="id">The id.</param>
        /// <param name="value">The value.</param>
        public static void ParseLookupField(bool parse, DataRow newRow, string propName, string id, string value)
        {
            // With parse true, newRow must have both propName and propName + "_Value" columns: id
            // "3" and value "Finance" go to each separately. Otherwise the single column gets the
            // lookup form "3;#Finance".
            if (parse)
            {
                newRow[propName] = id;
                newRow[propName + "_Value"] = value;
            }
            else
            {
                newRow[propName] = id + ";#" + value;
            }
        }

        /// <summary>
        /// Gets the number field.
        /// </summary>
        /// <param name="propValue">The prop value.</param>
        /// <param name="prop">The prop.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="hidden">if set to <c>true</c> [hidden].</param>
        /// <param name="typeAsString">The type as string.</param>
        /// <returns></returns>
        private static RuntimeField getNumberField(object propValue, Property prop, bool readOnly, bool hidden, string typeAsString)
        {
            // A null value returns a field with a null value without reading Percentage or the
            // range metadata, so clearing a number skips all validation.
            if (propValue == null)
            {
                return new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, null, "");
            }
            RuntimeField runtimeField = null;
            // Percentage must be present as a boxed bool.
            bool isPercentage = (bool)prop.MetaData.ServiceProperties["Percentage"];
            // double.Parse uses the current culture and throws FormatException on text such as
            // "abc".
            double value = double.Parse(propValue.ToString());
            bool paramsOutOfRange = false;
            double minimumValue = int.MinValue;
            double maximumValue = int.MaxValue;
            // A percentage is entered as 0 to 100 and stored as a fraction, for example 45 becomes
            // 0.45. A negative value is out of range and throws.
            if (isPercentage)
            {
                // Both bounds are inclusive after dividing: 100 becomes 1 and is accepted, while
                // 150 becomes 1.5 and throws.
                value = value / 100;
                if (value >= 0 && value <= 1)
                {
                    runtimeField = new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, value, "");
                }
                else
                {
                    paramsOutOfRange = true;
                }
            }
            else
            {
                // MinimumValue and MaximumValue must be boxed doubles. Both bounds are inclusive,
                // so a range of 0 to 10 accepts 10 and rejects 10.5.
                minimumValue = (double)prop.MetaData.ServiceProperties["MinimumValue"];
                maximumValue = (double)prop.MetaData.ServiceProperties["MaximumValue"];
                if (value >= minimumValue && value <= maximumValue)
                {
                    runtimeField = new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, value, "");
                }
                else
                {
                    paramsOutOfRange = true;
                }
            }
            // An out-of-range value throws a general Exception carrying the resource message
            // instead of returning a field.
            if (paramsOutOfRange)
            {
                throw new Exception(Resources.error_NumericValueNotInExpectedRange);
            }
            return runtimeField;
        }

        /// <summary>
        /// Builds a generic list of <see cref="RuntimeField">RuntimeFields</see> from a collection of service SDK <see cref="Property">properties</see>.
        /// </summary>
        /// <param name="properties">The collection of service SDK properties to transform.</param>
        /// <returns></returns>
        public static List<RuntimeField> BuildBasicRuntimeFieldListFromProperties(IEnumerable<Property> properties)
        {
            // Unlike GetSearchFields, this ignores the value, the cleared state and the
            // readonly/hidden metadata. It uses the two-argument RuntimeField constructor and sets
            // TypeAsString afterwards.
            if (properties == null)
                throw new ArgumentNullException("properties");
            List<RuntimeField> runtimeFieldList = new List<RuntimeField>();
            foreach (Property prop in properties)
            {
                // Properties with neither SPField.Type nor typeasstring metadata are skipped.
                object oTypeAsString = prop.MetaData.ServiceProperties["SPField.Type"] ?? prop.MetaData.ServiceProperties["typeasstring"];
                if (oTypeAsString != null)
                {
                    RuntimeField runtimeField = null;
                    string sTypeAsString = oTypeAsString.ToString();

                    //Need special handling for calculated fields, since we don't know what type they are at desing time. In this case we pass in the calculatedfieldtypeasstring value
                    if (sTypeAsString.Equals("Calculated", StringComparison.OrdinalIgnoreCase))
                    {
                        // The Calculated check ignores case. A Calculated field without
                        // calculatedfieldtypeasstring metadata produces no field and is left out
                        // of the list.
                        if (prop.MetaData.ServiceProperties["calculatedfieldtypeasstring"] != null)
                        {
                            string calcType = prop.MetaData.ServiceProperties["calculatedfieldtypeasstring"].ToString();
                            runtimeField = new RuntimeField(prop.Name, prop.Value) { TypeAsString = calcType };
                        }
                    }
                    else
                    {
                        runtimeField = new RuntimeField(prop.Name, prop.Value) { TypeAsString = sTypeAsString };
                    }

                    if (runtimeField != null)
                        runtimeFieldList.Add(runtimeField);
                }
            }
            return runtimeFieldList;
        }
    } 
}
