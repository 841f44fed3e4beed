/*
 * Wraps a service object while it is being described, so schema code can add a property or a
 * method in one call each. The constructor creates the object with Active set to true and with
 * display metadata. AddProperty and AddMethod build the item, attach it to the object's Properties
 * or Methods collection, and return it for further configuration. PersonalSetting and
 * SharedSetting build their whole schema through this wrapper, and DescribeSchema then adds the
 * wrapped ServiceObject to the service.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    public sealed class K2GenericSettingsServiceObject
    {
        internal ServiceObject ServiceObject { get; set; }

        internal K2GenericSettingsServiceObject(String name,
                                                String displayName,
                                                String description)
        {
            ServiceObject = new ServiceObject(name);
            ServiceObject.Active = true;

            ServiceObject.MetaData.DisplayName = displayName;
            ServiceObject.MetaData.Description = description;
        }

        /// <summary>
        /// Omitting the description passes null.
        /// </summary>
        internal K2GenericSettingsServiceObject(String name, String displayName) : 
            this(name, displayName, null) { 
        }

        internal K2GenericSettingsMethod AddMethod(String name
                                             , String displayName
                                             , MethodType methodType
                                             , String description)
        {
            // The method wrapper is built first, and only its ServiceMethod is attached; the
            // wrapper is returned so callers can go on setting inputs and validation on that same
            // method.
            var method = new K2GenericSettingsMethod(name, displayName, methodType, description);
            ServiceObject.Methods.Add(method.ServiceMethod);

            return method;
        }

        internal K2GenericSettingsMethod AddMethod(String name,
                                             String displayName, 
                                             MethodType methodType)
        {
            return AddMethod(name, displayName, methodType, null);
        }

        internal K2GenericSettingsMethod AddMethod(String name, MethodType methodType)
        {
            // With no display name given, the method name is used as its display name too.
            return AddMethod(name, name, methodType, null);
        }

        /// <summary>
        /// Properties added here populate the collection that PersonalSetting and SharedSetting
        /// later loop over to fill method inputs and returns.
        /// </summary>
        internal Property AddProperty(String name, String displayName, SoType soType)
        {
            var property = new Property(name);

            property.MetaData.DisplayName = displayName;
            property.SoType = soType;

            ServiceObject.Properties.Add(property);

            return property;
        }

        internal Property AddProperty(String name, String displayName)
        {
            // Text is the default type; in this document only the ID properties pass Number.
            return AddProperty(name, displayName, SoType.Text);
        }
    }
}
