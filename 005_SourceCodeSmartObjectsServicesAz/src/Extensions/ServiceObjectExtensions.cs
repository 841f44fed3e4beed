using System.Linq.Expressions;
using System.Text;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    /// <summary>
    /// General extension methods for the Service Object type.
    /// </summary>
    public static class ServiceObjectExtensions
    {
        /// <summary>
        /// Builds a filter from the inputs matching T's properties. Array properties expand their
        /// comma-separated values into OR terms, and the other properties are combined with AND.
        /// </summary>
        public static string BuildFilterGenerator<T>(this ServiceObject serviceObject)
        {
            var filterString = string.Empty;
            var type = typeof(T);
            var propertyNameString = string.Empty;
            foreach (var property in type.GetProperties())
            {
                // The Graph "Id" property is read from the "ObjectId" input.
                propertyNameString = property.Name == "Id" ? "ObjectId" : property.Name;
                var value = serviceObject.GetInputValue(propertyNameString);
                // Inputs that are omitted or resolve to null add no term to the filter.
                if (value == null)
                    continue;

                if (property.PropertyType.IsArrayOrEnumerable())
                {
                    var valuesToCheck = Convert.ToString(value).Split(Constants.SplitDelimeter);
                    foreach (var valueToCheck in valuesToCheck)
                    {
                        // Compares with the C# property name, which is "Id" after renaming, so a
                        // property literally named "ObjectId" gets the blank check.
                        if (property.Name == "ObjectId")
                        {
                            if (!string.IsNullOrEmpty(valueToCheck.ToString()) && !string.IsNullOrWhiteSpace(valueToCheck.ToString()))
                                filterString = FilterGenerator.AddEqualsExpression<T>(filterString, property.Name, valueToCheck, ExpressionType.Or);
                        }
                        else
                        {
                            filterString = FilterGenerator.AddEqualsExpression<T>(filterString, property.Name, valueToCheck, ExpressionType.Or);
                        }
                    }

                }
                else
                {
                    filterString = FilterGenerator.AddEqualsExpression<T>(filterString, property.Name, value, ExpressionType.And);
                }
            }
            return filterString;
        }

        /// <summary>
        /// With no method filter the given filter comes back unchanged; otherwise the method's
        /// filter XML is parsed for T.
        /// </summary>
        public static string BuildFilterGeneratorFromFilter<T>(this ServiceObject serviceObject, string filter)
        {
            if (filter == null)
            {
                throw new NullReferenceException("filter is not allowed to be null");
            }
            if (!string.IsNullOrEmpty(serviceObject.GetExecuteMethod().Filter))
            {
                return FilterGenerator.ParseFilterXML<T>(filter, XElement.Parse(serviceObject.GetExecuteMethod().Filter));
            }
            return filter;
        }
        /// <summary>
        /// Produces a DataTable row filter such as "City = 'O''Hare' AND State = 'IL'", skipping
        /// blank values and doubling single quotes.
        /// </summary>
        public static string BuildEqualsRowFilterFromInputProperties(this ServiceObject serviceObject)
        {            
            var filters = new StringBuilder();
            foreach (var property in serviceObject.Properties)
            {
                if (property.Value is null || string.IsNullOrWhiteSpace(property.Value.ToString()))
                    continue;

                if (filters.Length != 0)
                    filters.AppendFormat(" AND ");
                
                filters.AppendFormat("{0} = '{1}'", property.Name, property.Value.ToString().Replace("'", "''"));              
            }
            return filters.ToString();
        }

        /// <summary>
        /// Will get the derived value for a given property name. It will check for the
        /// Input Property (which is all the non blob properties). If it isn't found
        /// in the Input properties it will check the method parameters.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="inputName">The name of the input.</param>
        /// <param name="ignoreCase">Should we search with case insensitivity, default is True.</param>
        /// <returns></returns>
        public static ValueBehaviour GetDerivedValueBehaviour(this ServiceObject serviceObject, string inputName, bool ignoreCase = true)
        {
            // Input properties are searched before method parameters, so an input property wins
            // when both have the same name.
            var case1 = StringComparison.InvariantCultureIgnoreCase;
            if (!ignoreCase)
                case1 = StringComparison.InvariantCulture;
            var method = serviceObject.GetExecuteMethod();
            foreach (string name in method.InputProperties)
            {
                if (name.Equals(inputName, case1))
                    return serviceObject.Properties[name].GetDerivedValueBehaviour();
            }
            foreach (var methodParameter in method.MethodParameters)
            {
                if (methodParameter.Name.Equals(inputName, case1))
                    return methodParameter.GetDerivedValueBehaviour();
            }

            // An unknown name counts as Omit, so callers leave the matching field untouched.
            return ValueBehaviour.Omit;
        }

        /// <summary>
        /// This will return the first <see cref="Method"/>
        /// which is the one used by the Execute Method.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns>The first <see cref="Method"/>.</returns>
        public static Method GetExecuteMethod(this ServiceObject serviceObject)
        {
            // Relies on the executing method being at index 0.
            return serviceObject.Methods[0];
        }

        /// <summary>
        /// This will get the value for the given input name. It will check the Input
        /// Properties (generally the none blob properties) first. If it isn't found
        /// in the Input properties it will check the method parameters.
        /// </summary>
        /// <param name="serviceObject">The service object name.</param>
        /// <param name="inputName">The name of the input.</param>
        /// <param name="ignoreCase">Should we search with case insensitivity, default is True.</param>
        /// <returns>The Input/Parameter value</returns>

        public static object GetInputValue(this ServiceObject serviceObject, string inputName, bool ignoreCase = true)
        {
            var case1 = StringComparison.InvariantCultureIgnoreCase;
            if (!ignoreCase)
                case1 = StringComparison.InvariantCulture;
            var method = serviceObject.GetExecuteMethod();
            foreach (string name in method.InputProperties)
            {
                if (name.Equals(inputName, case1))
                    return serviceObject.Properties[name].GetValue();
            }
            foreach (var methodParameter in method.MethodParameters)
            {
                if (methodParameter.Name.Equals(inputName, case1))
                    return methodParameter.GetValue();
            }

            // Null means either that no input has this name or that its value resolved to null.
            return null;
        }

        /// <summary>
        /// This will check if the name of a given Property of the passed in object matches the name of a property/Input/Method Parameter of the Service Object. If it does it will set the value from the Service Object
        /// Each property on the object passed in must conform to the simple types and GetInputValue.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="obj">The object to get the properties from.</param>
        public static void SetSimpleProperties(this ServiceObject serviceObject, object obj)
        {
            foreach (var prop in obj.GetType().GetProperties())
            {
                // Omitted inputs are skipped so that existing values on the object are kept.
                var setDirective = serviceObject.GetDerivedValueBehaviour(prop.Name);
                if (setDirective == ValueBehaviour.Omit) continue;
                var type = prop.PropertyType.GetUnderlyingType();

                // Only enum and simple types are copied; complex properties are left unchanged.
                if ((!type.IsEnum) && (!type.IsSimpleType()))
                    continue;
                prop.SetValue(obj, type.ConvertValue(serviceObject.GetInputValue(prop.Name)), null);
            }
        }

        /// <summary>
        /// This will check if the name of a given Property of the passed in object matches the name of a property/Input/Method Parameter of the Service Object. If it does it will set the value from the Service Object
        /// Each property on the object passed in must conform to the simple types and GetInputValue.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="obj">The object to get the properties from.</param>
        public static void SetSchemaChangedSimpleProperties(this ServiceObject serviceObject, object obj)
        {
            // Covers only the three properties whose connector names differ from the Graph names;
            // all other properties are skipped.
            var schemaPropertyName = string.Empty;
            foreach (var prop in obj.GetType().GetProperties())
            {
                schemaPropertyName = string.Empty;
                schemaPropertyName = string.Compare(prop.Name, "MobilePhone", StringComparison.InvariantCultureIgnoreCase) == 0 ? "Mobile" : schemaPropertyName;
                schemaPropertyName = string.Compare(prop.Name, "OfficeLocation", StringComparison.InvariantCultureIgnoreCase) == 0 ? "PhysicalDeliveryOfficeName" : schemaPropertyName;
                schemaPropertyName = string.Compare(prop.Name, "FaxNumber", StringComparison.InvariantCultureIgnoreCase) == 0 ? "FacsimileTelephoneNumber" : schemaPropertyName;

                if (string.IsNullOrEmpty(schemaPropertyName)) continue;
                var setDirective = serviceObject.GetDerivedValueBehaviour(schemaPropertyName);
                if (setDirective == ValueBehaviour.Omit) continue;
                var type = prop.PropertyType.GetUnderlyingType();

                if ((!type.IsEnum) && (!type.IsSimpleType()))
                    continue;
                prop.SetValue(obj, type.ConvertValue(serviceObject.GetInputValue(schemaPropertyName)), null);
            }
        }


        /// <summary>
        /// This will try and get the Input Value for a given input.
        /// </summary>
        /// <typeparam name="T">The type we are trying to convert to.</typeparam>
        /// <param name="serviceObject">The service object name.</param>
        /// <param name="inputName">The name of the input.</param>
        /// <param name="value">The out value.</param>
        /// <param name="ignoreCase">Should we search with case insensitivity, default is True.</param>
        /// <returns>Weather it could find the input or not.</returns>
        public static bool TryGetInputValue<T>(this ServiceObject serviceObject, string inputName, out T value, bool ignoreCase = true)
        {
            // Only a direct cast is tried, so a string input of "5" asked for as an int fails and
            // returns false.
            var input = serviceObject.GetInputValue(inputName, ignoreCase);
            if (input == null)
            {
                value = default(T);
                return false;
            }

            try
            {
                //this may not work if they pass in a type that cannot be gotten from a string.
                value = (T)input;
            }
            catch
            {
                value = default(T);
                return false;
            }
            return true;
        }
    }
}
