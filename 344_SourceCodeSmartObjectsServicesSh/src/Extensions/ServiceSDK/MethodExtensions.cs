namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

    /// <summary>
    /// This class contains extension methods for <see cref="Method"/>.
    /// </summary>
    public static class MethodExtensions
    {
        /// <summary>
        /// Adds a service property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="serviceProperty">The service property to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddServiceProperty(this Method method, Property serviceProperty)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (serviceProperty == null)
            {
                throw new ArgumentNullException("serviceProperty");
            }

            // A duplicate name throws rather than overwriting, so each service property can be
            // added to a method only once.
            if (method.MetaData.ServiceProperties.Contains(serviceProperty.Name))
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_ServicePropertyExistsOnMethod, serviceProperty.Name));
            }

            method.MetaData.ServiceProperties.Add(serviceProperty.Name, serviceProperty.Value);

            return method;
        }

        /// <summary>
        /// Adds a service property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="servicePropertyDefinition">The service property to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddServiceProperty(this Method method, IServicePropertyDefinition servicePropertyDefinition)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (servicePropertyDefinition == null)
            {
                throw new ArgumentNullException("servicePropertyDefinition");
            }

            if (method.MetaData.ServiceProperties.Contains(servicePropertyDefinition.PropertyName))
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_ServicePropertyExistsOnMethod, servicePropertyDefinition.PropertyName));
            }

            method.MetaData.ServiceProperties.Add(servicePropertyDefinition.PropertyName, servicePropertyDefinition.PropertyValue);

            return method;
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="parameterDefinition">The parameter to add.</param>
        /// <param name="required">Indicates whether the parameter is required.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddParameter(this Method method, IParameterDefinition parameterDefinition, bool required = false)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameterDefinition == null)
            {
                throw new ArgumentNullException("parameterDefinition");
            }

            // IsRequired is set on the built parameter before the duplicate check, so a rejected
            // duplicate leaves the method unchanged.
            MethodParameter parameter = Models.Definitions.Parameters.ParameterDefinition.GetParameter(parameterDefinition);
            parameter.IsRequired = required;

            // Parameter names must be unique on a method. A second call with the same definition
            // throws.
            if (method.MethodParameters.Contains(parameter.Name))
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_ParamaterExistsOnMethod, parameter.Name));
            }

            method.MethodParameters.Create(parameter);

            return method;
        }

        /// <summary>
        /// Adds an input property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="property">The property to add.</param>
        /// <param name="required">Indicates whether the property is required.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddInputProperty(this Method method, Property property, bool required = false)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // The property is added first so that AddRequiredProperty, which demands an existing
            // input property, succeeds. Reversing the order would throw KeyNotFoundException.
            if (method.InputProperties.Contains(property.Name))
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_InputPropertyExistsOnMethod, property.Name));
            }

            method.InputProperties.Add(property);

            if (required)
            {
                AddRequiredProperty(method, property);
            }

            return method;
        }

        /// <summary>
        /// Adds an input property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="propertyDefinition">The property to add.</param>
        /// <param name="required">Indicates whether the property is required.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddInputProperty(this Method method, Models.Definitions.Properties.IPropertyDefinition propertyDefinition, bool required = false)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            return method.AddInputProperty(Models.Definitions.Properties.PropertyDefinition.GetProperty(propertyDefinition), required);
        }

        /// <summary>
        /// Adds an input property.
        /// </summary>
        /// <param name="method">The method to be modified</param>
        /// <param name="field">The <see cref="ISmoSPField"/> to add.</param>
        /// <param name="required">Indicates whether the property is required.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddInputProperty(this Method method, ISmoSPField field, bool required = false)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            Property property = field.GetProperty();
            return method.AddInputProperty(property, required);
        }

        /// <summary>
        /// Adds a group of input properties.
        /// </summary>
        /// <param name="method">The method to be modified</param>
        /// <param name="fields">The <see cref="ISmoSPField"/> s to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddInputProperties(this Method method, IEnumerable<ISmoSPField> fields)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // A null sequence adds nothing. Each field is added as optional, and the first
            // duplicate throws after earlier fields have already been added.
            foreach (ISmoSPField field in fields ?? Enumerable.Empty<ISmoSPField>())
            {
                method.AddInputProperty(field, false);
            }

            return method;
        }

        /// <summary>
        /// Adds a group of input properties.
        /// </summary>
        /// <param name="method">The method to be modified</param>
        /// <param name="properties">The properties to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddInputProperties(this Method method, IEnumerable<Property> properties)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // Unlike the field overload, a null properties sequence is not guarded here and the
            // foreach throws.
            foreach (Property property in properties)
            {
                method.AddInputProperty(property, false);
            }

            return method;
        }

        /// <summary>
        /// Adds a required input property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="property">The property to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddRequiredProperty(this Method method, Property property)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // A property can be marked required only after it is an input property on this method.
            // The RequiredProperties list is not checked for duplicates, so calling this twice
            // adds the property twice.
            if (method.InputProperties.Contains(property.Name))
            {
                method.Validation.RequiredProperties.Add(property);
                return method;
            }

            throw new KeyNotFoundException(string.Format(CultureInfo.InvariantCulture, SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_RequiredPropertyNotExistsOnMethod, property.Name));
        }

        /// <summary>
        /// Adds a required input property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="field">The <see cref="ISmoSPField"/> to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddRequiredProperty(this Method method, ISmoSPField field)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            Property property = field.GetProperty();
            return method.AddRequiredProperty(property);
        }

        /// <summary>
        /// Adds a group of required input properties.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="fields">The <see cref="ISmoSPField"/> s to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddRequiredProperties(this Method method, IEnumerable<ISmoSPField> fields)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // A null sequence adds nothing. Each field must already be an input property, or the
            // call throws partway through the sequence.
            foreach (ISmoSPField field in fields ?? Enumerable.Empty<ISmoSPField>())
            {
                method.AddRequiredProperty(field);
            }

            return method;
        }

        /// <summary>
        /// Adds a group of required input properties.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="properties">The properties to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddRequiredProperties(this Method method, IEnumerable<Property> properties)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // A null properties sequence is not guarded here.
            foreach (Property property in properties)
            {
                method.AddRequiredProperty(property);
            }

            return method;
        }

        /// <summary>
        /// Adds a return property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="property">The property to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddReturnProperty(this Method method, Property property)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // Unlike the other duplicate checks, this message also carries the method name, and
            // the property name is passed as the exception's parameter name.
            if (method.ReturnProperties.Contains(property.Name))
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_ReturnPropertyExistsOnMethod, property.Name, method.Name), property.Name);
            }

            method.ReturnProperties.Add(property);

            return method;
        }

        /// <summary>
        /// Adds a return property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="propertyDefinition">The property to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddReturnProperty(this Method method, Models.Definitions.Properties.IPropertyDefinition propertyDefinition)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (propertyDefinition == null)
            {
                throw new ArgumentNullException("propertyDefinition");
            }

            return method.AddReturnProperty(Models.Definitions.Properties.PropertyDefinition.GetProperty(propertyDefinition));
        }

        /// <summary>
        /// Adds a return property.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="field">The <see cref="ISmoSPField"/> to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddReturnProperty(this Method method, ISmoSPField field)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            Property property = field.GetProperty();
            return method.AddReturnProperty(property);
        }

        /// <summary>
        /// Adds a group of return properties.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="properties">The properites to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddReturnProperties(this Method method, IEnumerable<Property> properties)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // A null sequence adds nothing, and the first duplicate throws after earlier
            // properties were added.
            foreach (Property property in properties ?? Enumerable.Empty<Property>())
            {
                method.AddReturnProperty(property);
            }

            return method;
        }

        /// <summary>
        /// Adds a group of return properties.
        /// </summary>
        /// <param name="method">The method to be modified.</param>
        /// <param name="fields">The properites to add.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddReturnProperties(this Method method, IEnumerable<ISmoSPField> fields)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            foreach (ISmoSPField field in fields ?? Enumerable.Empty<ISmoSPField>())
            {
                method.AddReturnProperty(field);
            }

            return method;
        }

        #region Common

        /// <summary>
        /// Adds the base parameters.
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddBaseParameters(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            return method;
        }

        /// <summary>
        /// Adds the dynamic parameters.
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddDynamicParameters(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // SiteUrl then ListId are added as optional parameters. Calling this on a method that
            // already has either one throws.
            return method
                .AddBaseParameters()
                .AddParameter(Models.Definitions.Parameters.ParameterDefinitions.SiteUrl, false)
                .AddParameter(Models.Definitions.Parameters.ParameterDefinitions.ListId, false);
        }

        /// <summary>
        /// Adds the content parameters.
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddContentParameters(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // Only ListUrl is added, as optional. Calling this again on the same method throws.
            return method
                .AddBaseParameters()
                .AddParameter(Models.Definitions.Parameters.ParameterDefinitions.ListUrl, false);
        }

        /// <summary>
        /// Adds the base properties
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddBaseProperties(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            return method;
        }

        /// <summary>
        /// Adds the management properties
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddManagementProperties(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // SubSiteRelativeUrl becomes an optional input property. Adding it a second time
            // throws.
            return method
                .AddBaseProperties()
                .AddInputProperty(Models.Definitions.Properties.PropertyDefinitions.SubSiteRelativeUrl, false);
        }

        /// <summary>
        /// Adds the content properties
        /// </summary>
        /// <param name="method">The method to modify.</param>
        /// <returns>The method after the addition has occurred.</returns>
        public static Method AddContentProperties(this Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            return method
                .AddBaseProperties();
        }

        /// <summary>
        /// Returns the value for a given <see cref="Method"/> parameter as it is defined in the SmartFunction Wizard UI.
        /// </summary>
        /// <param name="method">This <see cref="Method"/>.</param>
        /// <param name="parameter">The <see cref="Method"/> parameter name.</param>
        /// <param name="defaultValue">The default value in place of <see langword="null"/>.</param>
        /// <returns>The value for the given method parameter as it is defined in the SmartFunction Wizard UI.</returns>
        public static string GetParameterValue(this Method method, Models.Interfaces.IParameterDefinition parameter, string defaultValue)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Parameter names match ignoring case, and the first match wins.
            MethodParameter methodParameter = method.MethodParameters.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, parameter.Name));

            if (methodParameter == null)
            {
                return defaultValue;
            }

            if (methodParameter.Value == null)
            {
                return defaultValue;
            }

            // The text "scnull", in any case, is read as no value, the same as a missing parameter
            // or a null value, and gives defaultValue.
            if (StringComparer.OrdinalIgnoreCase.Equals(methodParameter.Value.ToString(), "scnull"))
            {
                return defaultValue;
            }

            return methodParameter.Value.ToString();
        }

        /// <summary>
        /// Returns the value for a given <see cref="Method"/> property as it is defined in the SmartFunction Wizard UI.
        /// </summary>
        /// <param name="method">This <see cref="Method"/>.</param>
        /// <param name="property">The <see cref="Method"/> property name.</param>
        /// <param name="defaultValue">The default value in place of <see langword="null"/>.</param>
        /// <returns>The value for the given method parameter as it is defined in the SmartFunction Wizard UI.</returns>
        public static string GetPropertyValue(this Method method, Models.Definitions.Properties.IPropertyDefinition property, string defaultValue)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            // Properties are read from the grandparent of the method, not from the method itself,
            // so the method must be attached at two levels.
            if (method.Parent == null || method.Parent.Parent == null)
            {
                throw new ArgumentException(string.Format(SourceCode.SmartObjects.Services.SharePoint15.Common.Properties.Resources.error_MethodNotLinkedToServiceObject, method.Name));
            }

            Property methodProperty = method.Parent.Parent.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, property.Name));

            if (methodProperty == null)
            {
                return defaultValue;
            }

            if (methodProperty.Value == null)
            {
                return defaultValue;
            }

            // "scnull" in any case maps to defaultValue, as in GetParameterValue.
            if (StringComparer.OrdinalIgnoreCase.Equals(methodProperty.Value.ToString(), "scnull"))
            {
                return defaultValue;
            }

            return methodProperty.Value.ToString();
        }

        #endregion
    }
}
