using System;
using System.Collections;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Provides the class PropertyExtensions with some useful extension methods.
    /// </summary>
    public static class PropertyExtensions
    {
        /// <summary> 
        /// Adds a parameter info value to the 2008 serviceProperty meta data.
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which the parameter info value should be associated.</param> 
        /// <param name="parameterInfo">A System.Reflection.ParameterInfo instance that provides a parameter value with which to populate the new 2008 service property.</param> 
        public static void AddParameterInfoName(this Property property, ParameterInfo parameterInfo) => property.MetaData.ServiceProperties.Add("parameterInfoName", parameterInfo.Name);

        /// <summary> 
        /// Adds a propertyinfo value to the 2008 serviceProperty meta data. 
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which the propertyinfo value should be associated.</param> 
        /// <param name="propertyInfo">A System.Reflection.PropertyInfo instance that provides a propertyinfo value with which to populate the new 2008 service property.</param> 
        public static void AddPropertyInfoName(this Property property, PropertyInfo propertyInfo) => property.MetaData.ServiceProperties.Add("propertyInfoName", propertyInfo.Name);

        /// <summary>
        /// Adds the resolved type.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="type">The type to add to the collection of resolved types.</param>
        public static void AddResolvedType(this Property property, IEndpointFormatter endpointFormatter, Type type) => property.MetaData.AddResolvedType(endpointFormatter, type);

        /// <summary> 
        /// Returns the formatted endpoint property type value of the property you are trying to retrieve. 
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which to retrieve the formatted endpoint property value.</param> 
        /// <returns>
        /// The formatted endpoint property value of the property you are trying to retrieve, or null if there isn't one
        /// </returns> 
        public static EndpointPropertyType? GetEndpointPropertyType(this Property property)
        {
            // The initial value only gives TryParse its enum type; the result is null whenever
            // parsing fails.
            var parsedValue = EndpointPropertyType.ItemValue;

            return EnumExtensions.TryParse(parsedValue, (object)property.MetaData.ServiceProperties["endpointPropertyType"], out parsedValue)
                ? (EndpointPropertyType?)parsedValue
                : null;
        }

        /// <summary> 
        /// Returns the formatted value of the property you are trying to retrieve. 
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which to retrieve the formatted string value.</param> 
        /// <exception cref="System.ArgumentNullException">Thrown if the property argument is null.</exception>
        /// <returns>The formatted string value of the property you are trying to retrieve.</returns>
        public static object GetFormattedValue(this Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            // FormatValue runs before the value is read, so the null check below sees the
            // formatted value.
            property.FormatValue();

            var value = property.Value == null ? null : property.Value.ToString();

            // An empty string and the text "scnull", in any case, both count as null. Otherwise
            // the original object is returned, not its string form.
            return string.IsNullOrEmpty(value) || value.Equals("scnull", StringComparison.InvariantCultureIgnoreCase) ? null : property.Value;
        }

        /// <summary> 
        /// Returns the parameter info value of the specified property.  
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance that contains the value you want to return.</param>   
        /// <returns>A string that represents the current parameter info value.</returns> 
        public static string GetParameterInfoName(this Property property) => property.MetaData.ServiceProperties["parameterInfoName"] as string;

        /// <summary> 
        /// Returns the propertyinfo of the current instance.
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which to retrieve the formatted string value.</param>  
        /// <returns>A string that represents the current propertyinfo.</returns> 
        public static string GetPropertyInfoName(this Property property) => property.MetaData.ServiceProperties["propertyInfoName"] as string;

        /// <summary>
        /// Gets all the resolved types for the current property.
        /// </summary>
        /// <param name="property">The property to retrieve resolved types for.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>List of resolved types for the property.</returns>
        public static Type GetResolvedType(this Property property, IEndpointFormatter endpointFormatter) => property.MetaData.GetResolvedType(endpointFormatter);

        /// <summary> 
        /// Determines if the item possesses the specified value. 
        /// </summary> 
        /// <param name="property">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance with which to calculate the necessity to return tags.</param>  
        /// <returns> 
        /// <see langword="true"/> if the item possesses the specified metadata; otherwise <see langword="false"/>.
        /// </returns> 
        public static bool IsEmpty(this Property property)
        {
            // Write-only properties are reported as empty together with null ones, so they are
            // never treated as having a readable value.
            switch (property.ValueBehaviour)
            {
                case ServiceSDK.Types.ValueBehaviour.WriteOnly:
                case ServiceSDK.Types.ValueBehaviour.Null:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary> 
        /// Populates the service object returned resultTable with the returned .net Objects. 
        /// </summary> 
        /// <param name="returnProperty">A Source Code.SmartObjects.Services.ServiceSDK.Objects.Property instance that represents the method's objectReturnParameter.</param> 
        /// <param name="endpointFormatter">The <see cref="IEndpointFormatter"/> to use for serialization.</param>
        /// <param name="arrayValues">An enummerable list of the returned .net object type. This can be List&lt;MyNetObject&gt;, Collection&lt;MyNetObject&gt; or MyNetObject[].</param> 
        public static void PopulateList(this Property returnProperty, IEndpointFormatter endpointFormatter, IEnumerable arrayValues)
        {
            // A null list leaves the result table uninitialised. An empty list still initialises
            // it, giving zero rows.
            if (arrayValues == null)
                return;

            // The result table is initialised once, before the loop, so each bind below adds one
            // row instead of resetting the table.
            returnProperty.Parent.InitResultTable();

            foreach (var arrayValue in arrayValues)
            {
                // The type comes from each element, not from the declared item type. Derived
                // instances are serialized as their runtime type, and a null element throws here.
                var type = arrayValue.GetType();
                if (type.IsSimpleType())
                    returnProperty.Value = arrayValue;
                else
                    returnProperty.Value = endpointFormatter.Serialize(arrayValue, type);

                // Binding after each assignment writes one row per element, holding the value
                // current at that moment.
                returnProperty.Parent.BindPropertiesToResultTable();
            }
        }
    }
}
