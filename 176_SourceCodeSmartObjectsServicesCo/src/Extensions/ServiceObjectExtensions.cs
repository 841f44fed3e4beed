using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.Common.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="ServiceObject"/> extensions.
    /// </summary>
    public static class ServiceObjectExtensions
    {
        /// <summary>
        /// Creates a new <see cref="Property"/> and adds it to the <see cref="ServiceObject"/>.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="name">The name of the <see cref="Property"/>.</param>
        /// <param name="displayName">The display name of the <see cref="Property"/>.</param>
        /// <param name="soType">The type of the <see cref="Property"/>.</param>
        /// <param name="description">The Property description.</param>
        /// <returns>The ServiceObject.</returns>
        public static ServiceObject AddProperty(this ServiceObject serviceObject, string name, string displayName, SoType soType = SoType.Text, string description = "")
        {
            Requires.NotNull(serviceObject, "serviceObject");
            Requires.NotNullOrWhiteSpace(name, "name");

            // Duplicate names throw instead of replacing the existing property.
            if (serviceObject.Properties.Contains(name))
            {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture,
                    CommonException.ServicePropertyDuplicateException, serviceObject.Name, name));
            }

            // A blank display name falls back to the name.
            var prop = SoFactory.CreateProperty(name, displayName, soType, description);
            serviceObject.Properties.Add(prop);
            return serviceObject;
        }

        /// <summary>
        /// Gets the value of the specified <see cref="Property"/>.
        /// </summary>
        /// <typeparam name="T">Type of the result.</typeparam>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="name">The name of the <see cref="Property"/> to be returned.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns></returns>
        public static T GetValue<T>(this ServiceObject serviceObject, string name, bool required)
        {
            Requires.NotNull(serviceObject, "serviceObject");
            Requires.NotNullOrWhiteSpace(name, "name");

            // A property that is not defined on the object is treated like a missing value.
            if (!serviceObject.Properties.Contains(name))
            {
                if (required)
                {
                    throw new BrokerException(string.Format(CultureInfo.InvariantCulture,
                        CommonException.NullOrEmptyRequiredProperty, name));
                }

                return default(T);
            }

            // The property value is formatted before reading, so the value read below is the
            // formatted one.
            serviceObject.Properties[name].FormatValue();
            if (serviceObject.TryGetPropertyValue(name, out object value))
            {
                // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used;
                // for example int? converts to int and is then boxed back.
                var nullableType = Nullable.GetUnderlyingType(typeof(T));
                return nullableType != null ? (T)Convert.ChangeType(value, nullableType) : (T)Convert.ChangeType(value, typeof(T));
            }

            // An existing property with no value throws only when required; otherwise default(T)
            // is returned.
            if(required)
            {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture, CommonException.NullOrEmptyRequiredProperty, name));
            }

            return default(T);
        }
    }
}
