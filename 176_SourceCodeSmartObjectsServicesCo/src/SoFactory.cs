using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;

namespace SourceCode.SmartObjects.Services.Common
{
    /// <summary>
    /// <see cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects"/> Factory class.
    /// </summary>
    public static class SoFactory
    {
        /// <summary>
        /// Creates a <see cref="Property"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">String representing the Caption property of the Property,
        /// if left null the name is used.</param>
        /// <param name="type">The type.</param>
        /// <param name="description">The description.</param>
        /// <returns>The created Property</returns>
        public static Property CreateProperty(string name, string displayName, SoType type, string description)
        {
            // Only null is rejected here, so an empty or whitespace name reaches the Property
            // unchanged.
            Requires.NotNull(name, "name");
            // A whitespace-only display name is treated as missing and replaced by the name.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                displayName = name;
            }

            var property = new Property
            {
                Name = name,
                MetaData = { DisplayName = displayName, Description = description },
                SoType = type
            };
            // Type must be set after SoType is assigned, because it is derived from SoType.
            property.AddType();

            return property;
        }

        /// <summary>
        /// Creates a service object.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="active">if set to <c>true</c> [active].</param>
        /// <returns></returns>
        public static ServiceObject CreateServiceObject(string name, string displayName, bool active = true)
        {
            // Unlike CreateProperty, a whitespace-only name is rejected here.
            Requires.NotNullOrWhiteSpace(name, "name");
            if (string.IsNullOrWhiteSpace(displayName))
            {
                displayName = name;
            }

            return new ServiceObject(name) { Active = active, MetaData = { DisplayName = displayName } };
        }

        /// <summary>
        /// Creates a Service <see cref="Method"/>.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <param name="displayName">Display name of the method, if string.Empty, methodName is used.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="description">The description.</param>
        /// <returns>The created Method.</returns>
        public static Method CreateMethod(Enum methodName, string displayName, MethodType methodType, string description = "")
        {
            // The enum member name becomes the method name, so renaming the member renames the
            // method.
            return CreateMethod(methodName.ToString(), displayName, methodType, description);
        }

        /// <summary>
        /// Creates a Service <see cref="Method"/>.
        /// </summary>
        /// <param name="name">The method name.</param>
        /// <param name="displayName">Display name of the method, if string.Empty, methodName is used.</param>
        /// <param name="methodType">Type of the method.</param>
        /// <param name="description">The description.</param>
        /// <returns>The created Method.</returns>
        public static Method CreateMethod(string name, string displayName, MethodType methodType, string description)
        {
            // Only null or empty falls back to the name; a whitespace display name is kept as
            // given, unlike the other factories. The name itself is not checked.
            if(string.IsNullOrEmpty(displayName))
            {
                displayName = name;
            }
            return new Method
            {
                Name = name,
                Type = methodType,
                MetaData = { DisplayName = displayName, Description = description }
            };
        }

        /// <summary>
        /// Creates a <see cref="MethodParameter"/>.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="displayName">String representing the Caption property of the parameter,
        /// if left null the name is used.</param>
        /// <param name="type">The type.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="description">The description.</param>
        /// <returns>The created <see cref="MethodParameter"/>.</returns>
        public static MethodParameter CreateParameter(string name, string displayName, SoType type, bool required, string description)
        {
            Requires.NotNull(name, "name");

            if (string.IsNullOrWhiteSpace(displayName))
            {
                displayName = name;
            }

            var parameter = new MethodParameter
            {
                Name = name, 
                MetaData = { DisplayName = displayName, Description = description },
                SoType = type, 
                IsRequired = required
            };
            // Called after SoType is set so Type matches it.
            parameter.AddType();

            return parameter;
        }

        /// <summary>
        /// Converts <see cref="SoType"/> to common <see cref="Type"/>.
        /// </summary>
        /// <param name="soType">The SoType.</param>
        /// <returns>The appropriate type.</returns>
        public static string GetValueType(SoType soType)
        {
            // Returns the full CLR type name as a string, such as "System.Int64" for Number and
            // Autonumber; every unlisted type maps to System.String.
            switch (soType)
            {
                case SoType.Guid:
                case SoType.AutoGuid:
                    return typeof(Guid).FullName;
                case SoType.Number:
                case SoType.Autonumber:
                    return typeof(long).FullName;
                case SoType.DateTime:
                case SoType.Date:
                case SoType.Time:
                    return typeof(DateTime).FullName;
                case SoType.Decimal:
                    return typeof(decimal).FullName;
                case SoType.Text:
                case SoType.Memo:
                    return typeof(string).FullName;
                case SoType.YesNo:
                    return typeof(bool).FullName;
                case SoType.Image:
                case SoType.File:
                case SoType.HyperLink:
                case SoType.MultiValue:
                case SoType.Xml:
                case SoType.Default:
                    return typeof(string).FullName;
                default:
                    return typeof(string).FullName;
            }
        }
    }
}
