/*
 * Generates and runs serialization service objects for XML-typed properties. At design time
 * AddSerializationServiceObjects finds every XmlProperty on the instance's service objects. For
 * each one, AddServiceObject creates a companion service object filed under a per-owner subfolder,
 * with Serialize and Deserialize methods, plus three array methods when the property is an array.
 * At run time Execute records the called Method and its ServiceObject in the two properties, which
 * the private Execute helpers then read to move values between the element properties and the
 * serialized XML property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Xml.Schema;
using SourceCode.SmartObjects.Services.ConnectService.Extensions;
using SourceCode.SmartObjects.Services.ConnectService.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    #region SerializationServiceObject Class

    public class SerializationServiceObject
    {
        #region Constructors

        public SerializationServiceObject() { }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by Execute before dispatch; the Execute helpers read it, so they cannot run on an
        /// instance where it has not been set.
        /// </summary>
        public Method Method { get; set; }

        /// <summary>
        /// Assigned by AddServiceObject when building and by Execute when running; every Add*Method
        /// helper appends to this object, so it must be set first.
        /// </summary>
        public ServiceObject ServiceObject { get; set; }

        #endregion

        #region Public Methods

        public static void AddSerializationServiceObjects(ServiceInstance serviceInstance)
        {
            ServiceFolder objectTypesFolder = serviceInstance.GetObjectTypesFolder();
            // ToArray snapshots the XmlProperty list, so the loop is not reading
            // serviceInstance.ServiceObjects while each pass adds a new object to it.
            foreach (XmlProperty xmlProperty in serviceInstance.ServiceObjects.SelectMany(
                s => s.Properties.OfType<XmlProperty>(),
                (s, p) => p).ToArray())
            {
                // A fresh instance per property keeps each generated object in its own
                // ServiceObject property.
                var serializationServiceObject = new SerializationServiceObject();
                serializationServiceObject.AddServiceObject(serviceInstance, objectTypesFolder, xmlProperty);
            }
        }

        public ServiceObject AddServiceObject(ServiceInstance serviceInstance, ServiceFolder folder, XmlProperty xmlProperty)
        {
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");
            if (folder == null)
                throw new ArgumentNullException("folder");
            if (xmlProperty == null)
                throw new ArgumentNullException("xmlProperty");

            ServiceObject connectServiceObject = xmlProperty.GetServiceObject();
            // Example: an owner display name "Order" and a property display name "Lines" give
            // "Order Lines".
            string soDisplayName = String.Format("{0} {1}", connectServiceObject.MetaData.DisplayName, ((Property)xmlProperty).MetaData.DisplayName);
            string soName = String.Format("{0} {1}", connectServiceObject.Name, ((Property)xmlProperty).Name);
            soName = serviceInstance.ServiceObjects.GetUniqueName(soName);

            ServiceFolder soFolder = serviceInstance.GetObjectTypesSubFolder(folder, connectServiceObject.Name, connectServiceObject.MetaData.DisplayName);
            ServiceObject = new ServiceObject();
            // The Name comes from GetUniqueName applied to the display name, while DisplayName
            // keeps the unaltered text.
            ServiceObject.Name = serviceInstance.ServiceObjects.GetUniqueName(soDisplayName); ;
            ServiceObject.MetaData.DisplayName = soDisplayName;
            // These links run both ways: the new object records its owner's name and its XML
            // property's name, and the XML property records the new object's name.
            ServiceObject.MetaData.AddServiceObject(connectServiceObject);
            ServiceObject.MetaData.AddXmlProperty(xmlProperty);
            ((Property)xmlProperty).MetaData.AddServiceObject(ServiceObject);
            ServiceObject.Active = true;
            serviceInstance.ServiceObjects.Add(ServiceObject);
            // Each owning service object gets one subfolder. The first generated object for an
            // owner attaches the new subfolder, and later ones go into the subfolder already
            // registered under that name.
            if (!folder.ServiceFolders.Contains(soFolder))
            {
                soFolder.Add(ServiceObject);
                folder.ServiceFolders.Add(soFolder);
            }
            else
                folder.ServiceFolders[soFolder.Name].Add(ServiceObject);

            // The element properties created here become the inputs or outputs of the methods
            // built below, so they must exist before any method is built.
            IEnumerable<Property> properties = ServiceObject.AddElementProperties(xmlProperty);
            AddSerializeMethod(properties, xmlProperty);
            AddDeserializeMethod(properties, xmlProperty);
            // A scalar XML property ends up with two methods, and an array property with five.
            if (xmlProperty.IsArray())
            {
                AddSerializeAddToArrayMethod(properties, xmlProperty);
                AddDeserializeArrayMethod(properties, xmlProperty);
                AddDeserializeTypedArrayMethod(properties, xmlProperty);
            }
            return ServiceObject;
        }

        /// <summary>
        /// Binds the call context, then dispatches on the method name; any name other than the five
        /// generated ones does nothing and raises no error.
        /// </summary>
        public void Execute(Method method)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            Method = method;
            ServiceObject = method.GetServiceObject();
            switch (method.Name)
            {
                case "Serialize":
                    ExecuteSerialize();
                    break;
                case "Deserialize":
                    ExecuteDeserialize();
                    break;
                case "SerializeAddItemToArray":
                    ExecuteSerializeAddItemToArray();
                    break;
                case "DeserializeArray":
                    ExecuteDeserializeArray();
                    break;
                case "DeserializeTypedArray":
                    ExecuteDeserializeTypedArray();
                    break;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A Read method that takes the serialized array and returns the SerializedItem property,
        /// whose list ExecuteDeserializeArray fills from the DeserializeArray result.
        /// </summary>
        private void AddDeserializeArrayMethod(IEnumerable<Property> properties, XmlProperty xmlProperty)
        {
            var methodDeserializeArray = new Method();
            methodDeserializeArray.Type = MethodType.Read;
            methodDeserializeArray.Name = "DeserializeArray";
            methodDeserializeArray.MetaData.DisplayName = Resources.DeserializeArray_Method_DisplayName;
            methodDeserializeArray.MetaData.AddConnectMethodType(ConnectMethodType.Serialization);
            ServiceObject.Methods.Add(methodDeserializeArray);

            // Serialized Array input property
            Property propertySerializedArray = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedArray, xmlProperty);
            methodDeserializeArray.InputProperties.Add(propertySerializedArray);

            // Serialized Item output property
            Property propertySerializedItem = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedItem, xmlProperty);
            methodDeserializeArray.ReturnProperties.Add(propertySerializedItem);
        }

        /// <summary>
        /// The inverse of Serialize: the serialized item XML goes in, and the element properties
        /// come back as return properties.
        /// </summary>
        private void AddDeserializeMethod(IEnumerable<Property> properties, XmlProperty xmlProperty)
        {
            var methodDeserialize = new Method();
            methodDeserialize.Type = MethodType.Create;
            methodDeserialize.Name = "Deserialize";
            methodDeserialize.MetaData.DisplayName = Resources.Deserialize_Method_DisplayName;
            methodDeserialize.MetaData.AddConnectMethodType(ConnectMethodType.Serialization);
            ServiceObject.Methods.Add(methodDeserialize);

            // Serialized Item input property
            Property propertySerializedItem = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedItem, xmlProperty);
            methodDeserialize.InputProperties.Add(propertySerializedItem);

            // Connect Properties output properties
            methodDeserialize.AddReturnProperties(properties);
        }

        /// <summary>
        /// Takes the same serialized array as DeserializeArray but returns the typed element
        /// properties instead of the SerializedItem property.
        /// </summary>
        private void AddDeserializeTypedArrayMethod(IEnumerable<Property> properties, XmlProperty xmlProperty)
        {
            var methodDeserializeTypedArray = new Method();
            methodDeserializeTypedArray.Type = MethodType.Read;
            methodDeserializeTypedArray.Name = "DeserializeTypedArray";
            methodDeserializeTypedArray.MetaData.DisplayName = Resources.DeserializeTypedArray_Method_DisplayName;
            methodDeserializeTypedArray.MetaData.AddConnectMethodType(ConnectMethodType.Serialization);
            ServiceObject.Methods.Add(methodDeserializeTypedArray);

            // Serialized Array input property
            Property propertySerializedArray = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedArray, xmlProperty);
            methodDeserializeTypedArray.InputProperties.Add(propertySerializedArray);

            // Connect Properties output properties
            methodDeserializeTypedArray.AddReturnProperties(properties);
        }

        /// <summary>
        /// Takes the current serialized array plus one item's element values and returns the array
        /// property again, so calls can be chained by feeding each returned array back in.
        /// </summary>
        private void AddSerializeAddToArrayMethod(IEnumerable<Property> properties, XmlProperty xmlProperty)
        {
            var methodSerializeAddItemToArray = new Method();
            methodSerializeAddItemToArray.Type = MethodType.Create;
            methodSerializeAddItemToArray.Name = "SerializeAddItemToArray";
            methodSerializeAddItemToArray.MetaData.DisplayName = Resources.SerializeAddItemToArray_Method_DisplayName;
            methodSerializeAddItemToArray.MetaData.AddConnectMethodType(ConnectMethodType.Serialization);
            ServiceObject.Methods.Add(methodSerializeAddItemToArray);

            // Serialized Array input/output property
            Property propertySerializedArray = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedArray, xmlProperty);
            methodSerializeAddItemToArray.InputProperties.Add(propertySerializedArray);
            // The same property is both input and return, so the XML written by
            // ExecuteSerializeAddItemToArray replaces the value that was passed in.
            methodSerializeAddItemToArray.ReturnProperties.Add(propertySerializedArray);

            // Connect Properties input properties
            methodSerializeAddItemToArray.AddInputProperties(properties);
        }

        /// <summary>
        /// Takes the element properties as inputs and returns the resulting XML in the
        /// SerializedItem property.
        /// </summary>
        private void AddSerializeMethod(IEnumerable<Property> properties, XmlProperty xmlProperty)
        {
            var methodSerialize = new Method();
            methodSerialize.Type = MethodType.Create;
            methodSerialize.Name = "Serialize";
            methodSerialize.MetaData.DisplayName = Resources.Serialize_Method_DisplayName;
            methodSerialize.MetaData.AddConnectMethodType(ConnectMethodType.Serialization);
            ServiceObject.Methods.Add(methodSerialize);

            // Serialized Item output property
            Property propertySerializedItem = ServiceObject.AddSerializationProperty(SerializationPropertyType.SerializedItem, xmlProperty);
            methodSerialize.ReturnProperties.Add(propertySerializedItem);

            // Connect Properties input properties
            methodSerialize.AddInputProperties(properties);
        }

        private void ExecuteDeserialize()
        {
            Property propertySerializedItem = ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedItem);
            // The item XML is read through GetFormattedStringValue; unlike the Serialize paths, no
            // result table is initialised here.
            Method.Deserialize(propertySerializedItem.GetFormattedStringValue());
        }

        private void ExecuteDeserializeArray()
        {
            var propertySerializedArray = ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedArray);
            var result = Method.DeserializeArray(propertySerializedArray.GetFormattedStringValue());
            // The result is loaded into the SerializedItem property through PopulateList rather
            // than through a single Value.
            ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedItem).PopulateList(result);
        }

        private void ExecuteDeserializeTypedArray()
        {
            Property propertySerializedArray = ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedArray);
            // Only the serialized array input is read here; all other work happens inside
            // Method.DeserializeTypedArray.
            Method.DeserializeTypedArray(propertySerializedArray.GetFormattedStringValue());
        }

        private void ExecuteSerialize()
        {
            string xml = Method.Serialize();
            // The result table is initialised and bound only after SerializedItem holds the new
            // XML.
            ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedItem).Value = xml;
            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        private void ExecuteSerializeAddItemToArray()
        {
            var propertySerializedArray = ServiceObject.GetSerializationProperty(SerializationPropertyType.SerializedArray);
            // The existing array XML goes in, and the returned XML overwrites the same property,
            // which is also the method's return property.
            string xml = Method.SerializeAddItemToArray(propertySerializedArray.GetFormattedStringValue()); ;
            propertySerializedArray.Value = xml;
            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        #endregion
    }

    #endregion
}
