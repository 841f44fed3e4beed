using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.Common.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="Method"/> extensions.
    /// </summary>
    public static class MethodExtensions
    {
        /// <summary>
        /// Adds the return <see cref="Property"/> from the existing <see cref="ServiceObject"/> to the <see cref="Method"/>.
        /// </summary>
        /// <param name="method">The Service method.</param>
        /// <param name="propName">The name of the Property.</param>
        /// <returns>The method.</returns>
        public static Method AddReturn(this Method method, string propName)
        {
            Requires.NotNull(method, "method");
            Requires.NotNullOrWhiteSpace(propName, "propName");

            // The method must already belong to a service object's method collection, because the
            // property is looked up through the grandparent.
            if (!method.Parent.Parent.Properties.Contains(propName))
            {
                // Only the name and object are passed, so the message argument order differs from
                // the resource text's placeholders.
                throw new BrokerException(string.Format(
                    CommonException.ServicePropertyNotFoundException, propName, method.Parent.Parent.Name));
            }

            var prop = method.Parent.Parent.Properties[propName];
            // Unlike AddInput, duplicates are not checked, so calling twice adds the property
            // twice.
            method.ReturnProperties.Add(prop);
            return method;
        }

        /// <summary>
        /// Adds the input <see cref="Property"/> from the existing <see cref="ServiceObject"/> to the <see cref="Method"/>.
        /// </summary>
        /// <param name="method">The Service method.</param>
        /// <param name="propName">The name of the Property.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>The Method.</returns>
        public static Method AddInput(this Method method, string propName, bool required = false)
        {
            Requires.NotNull(method, "method");
            Requires.NotNullOrWhiteSpace(propName, "propName");
            
            if (!method.Parent.Parent.Properties.Contains(propName))
            {
                throw new BrokerException(string.Format(
                    CommonException.ServicePropertyNotFoundException, propName, method.Parent.Parent.Name));
            }

            var prop = method.Parent.Parent.Properties[propName];
            // An already listed input is not added again, but the required flag is still applied.
            if (!method.InputProperties.Contains(prop.Name))
            {
                method.InputProperties.Add(prop);
            }

            if (required)
            {
                // Required properties are added without a duplicate check, so repeat calls with
                // required true can list the property more than once.
                method.Validation.RequiredProperties.Add(prop);
            }
            return method;
        }

        /// <summary>
        /// Creates a new <see cref="MethodParameter"/>.
        /// </summary>
        /// <param name="method">The Service method.</param>
        /// <param name="name">The name of the <see cref="MethodParameter"/>.</param>
        /// <param name="displayName">The display name of the <see cref="MethodParameter"/>.</param>
        /// <param name="soType">The type of the <see cref="MethodParameter"/>.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>The Method.</returns>
        public static Method CreateParameter(this Method method, string name, string displayName, SoType soType, bool required)
        {
            Requires.NotNull(method, "method");
            Requires.NotNullOrWhiteSpace(name, "name");

            // The parameter gets an empty description; a blank display name falls back to the
            // parameter name.
            var parameter = SoFactory.CreateParameter(name, displayName, soType, required, string.Empty);
            method.MethodParameters.Create(parameter);
            return method;
        }

        /// <summary>
        /// Gets the value of a <see cref="MethodParameter"/>.
        /// </summary>
        /// <typeparam name="T">Type of the result.</typeparam>
        /// <param name="method">The Service Method.</param>
        /// <param name="name">The name of the <see cref="MethodParameter"/>.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>The value of the <see cref="MethodParameter"/>.</returns>
        public static T GetValue<T>(this Method method, string name, bool required)
        {
            Requires.NotNull(method, "method");
            Requires.NotNullOrWhiteSpace(name, "name");

            // When an optional parameter is missing, value stays null and the default of T is
            // returned below.
            if (!method.TryGetParameterValue(name, out object value) && required)
            {
                throw new BrokerException(string.Format(
                    CultureInfo.InvariantCulture, CommonException.NullOrEmptyRequiredProperty, name));
            }

            // Conversion uses the current culture; a null value becomes the default of T.
            if (value == null)
            {
                return default(T);
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
