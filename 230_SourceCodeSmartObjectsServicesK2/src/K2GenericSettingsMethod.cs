/*
 * Wraps an SDK Method while it is being described. The constructor gives the method display
 * metadata and a type. The Add methods then collect its parameters, input properties, return
 * properties and required-property names. Each Add method builds or takes the item, puts it into
 * the matching collection on ServiceMethod, and returns the item when it created one.
 * K2GenericSettingsServiceObject.AddMethod creates these wrappers and attaches their ServiceMethod
 * to its service object, so anything added here later appears on that object's method.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    internal sealed class K2GenericSettingsMethod
    {
        internal Method ServiceMethod { get; set; }

        internal K2GenericSettingsMethod(String name
                                   , String displayName
                                   , MethodType methodType
                                   , String description)
        {
            ServiceMethod = new Method(name);
            ServiceMethod.MetaData.DisplayName = displayName;
            ServiceMethod.MetaData.Description = description;
            ServiceMethod.Type = methodType;
        }

        /// <summary>
        /// Omitting the description passes null, so the method is built with no description.
        /// </summary>
        internal K2GenericSettingsMethod(String name
                                   , String displayName
                                   , MethodType methodType)
            : this(name, displayName, methodType, null)
        {}

        /// <summary>
        /// Parameters go to MethodParameters, a list kept separate from InputProperties and
        /// ReturnProperties.
        /// </summary>
        internal MethodParameter AddParameter(String name
                                  , String displayName
                                  , String description)
        {
            var parameter = new MethodParameter(name);

            parameter.MetaData.DisplayName = displayName;
            parameter.MetaData.Description = description;

            ServiceMethod.MethodParameters.Add(parameter);

            return parameter;
        }

        internal MethodParameter AddParameter(String name, String displayName)
        {
            return AddParameter(name, displayName, null);
        }

        /// <summary>
        /// The new Property is added only to this method's inputs, not to any service object's
        /// Properties, and it gets no display name or SoType here.
        /// </summary>
        internal Property AddInputProperty(String name, String description)
        {
            var property = new Property(name);
            property.MetaData.Description = description;
            ServiceMethod.InputProperties.Add(property);
            return property;
        }

        internal Property AddInputProperty(String name)
        {
            return AddInputProperty(name, null);
        }

        /// <summary>
        /// Overwrites whatever description the property already had; the one-argument overload
        /// below passes null and so clears it.
        /// </summary>
        internal void AddInputProperty(Property property, String description)
        {
            property.MetaData.Description = description;
            ServiceMethod.InputProperties.Add(property);
        }

        internal void AddInputProperty(Property property)
        {
            AddInputProperty(property, null);
        }

        internal void AddReturnProperty(Property property)
        {
            ServiceMethod.ReturnProperties.Add(property);
        }

        /// <summary>
        /// Records the requirement by name only; nothing here checks that an input property with
        /// that name was added.
        /// </summary>
        internal void SetRequiredProperty(String name)
        {
            ServiceMethod.Validation.RequiredProperties.Add(name);
        }
    }
}
