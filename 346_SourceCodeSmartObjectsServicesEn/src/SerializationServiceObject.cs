/*
 * Builds and runs a service object that serializes and deserializes values of one .NET type
 * through an IEndpointFormatter. AddServiceObject either reuses an existing service object whose
 * display name matches the type, moving it into the given folder, or creates a new one and
 * registers the resolved type and its set of serialization methods. Execute later receives one of
 * those methods, restores the service object and resolved type from it, and dispatches on the
 * method name to an Execute routine. That routine reads input property values, converts them
 * through the formatter and writes the outputs into the service object's result table. The Add and
 * Execute helpers share state through the Method, ServiceObject and SerializableType properties,
 * so AddServiceObject or Execute must set these before any helper runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    /// <summary>
    /// Holds the working state for one serialization service object. The same instance is used both
    /// while the object's methods are defined and while one of them is executed.
    /// </summary>
    public class SerializationServiceObject
    {
        /// <summary>
        /// Set once by the constructor and passed to every property creation, type resolution,
        /// serialization and deserialization call below, so all of them use the same formatting
        /// rules.
        /// </summary>
        private readonly IEndpointFormatter _endpointFormatter;

        public SerializationServiceObject(IEndpointFormatter endpointFormatter)
        {
            _endpointFormatter = endpointFormatter;
        }

        /// <summary>
        /// The Service Object Method being executed.
        /// </summary>
        public Method Method { get; set; }

        /// <summary>
        /// The common <see cref="IEndpointFormatter"/> implementation.
        /// </summary>
        public IEndpointFormatter EndpointFormatter
        {
            get { return _endpointFormatter; }
        }

        /// <summary>
        /// The Type to be serialized.
        /// </summary>
        public Type SerializableType { get; set; }

        /// <summary>
        /// The Instance of Type to be serialized.
        /// </summary>
        public object SerializableTypeInstance { get; set; }
        
        /// <summary>
        /// The Service Object.
        /// </summary>
        public ServiceObject ServiceObject { get; set; }

        /// <summary>
        /// Adds the serialization Service Object.
        /// </summary>
        /// <param name="serviceInstance">The Service Instance where the Service Object will be added.</param>
        /// <param name="serializableType">The Type to be Serializable.</param>
        /// <param name="folder">THe Service Folder reference for the Service Object Folder generation.</param>
        /// <returns>The newly created serialization <see cref="ServiceObject"/>.</returns>
        public ServiceObject AddServiceObject(ServiceInstance serviceInstance, Type serializableType, ServiceFolder folder)
        {
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");

            if (serializableType == null)
                throw new ArgumentNullException("serializableType");

            if (folder == null)
                throw new ArgumentNullException("folder");

            // Stored before any method is added, because the Add helpers read SerializableType to
            // choose between a single ItemValue property and one property per member of the type.
            SerializableType = serializableType;

            //* Attempt to get a serialization service object if it already exists.
            //*
            //* The service object will be removed from the previous folder if it has already 
            //*  been created.
            var serviceObjectName = serializableType.GetDisplayName();
            // The type's display name is the lookup key, so a second call for the same type finds
            // the object created by the first call instead of creating a duplicate.
            ServiceObject = serviceInstance.ServiceObjects.GetOnDisplayName(serviceObjectName);
            if (ServiceObject != null)
            {
                // An existing object already in the target folder is left alone. Otherwise it is
                // removed from whichever folder holds it, if any, and then added here, so it ends
                // up in only this folder.
                if (!folder.Contains(ServiceObject))
                {
                    var serviceFolder = serviceInstance.ServiceFolders.GetServiceFolder(ServiceObject);
                    if (serviceFolder != null)
                        serviceFolder.Remove(ServiceObject);

                    folder.Add(ServiceObject);
                }

                // Returning early means the methods of an existing object are not built again. Its
                // method set stays as it was first created.
                return ServiceObject;
            }

            //*
            //* Create the ServiceObject.
            ServiceObject = new ServiceObject();
            // The system name comes from GetUniqueServiceObjectName, while the display name stays
            // the plain type display name, which is the key that the lookup above searches on.
            ServiceObject.Name = serviceInstance.GetUniqueServiceObjectName(serviceObjectName);
            ServiceObject.MetaData.DisplayName = serviceObjectName;
            // Records the type on the service object, so that Execute can later recover it with
            // GetResolvedType, given only a method.
            ServiceObject.AddResolvedType(EndpointFormatter, serializableType);
            ServiceObject.Active = true;
            // The object is created and assigned to ServiceObject before the Add helpers run,
            // because each helper creates its method on ServiceObject.
            serviceInstance.ServiceObjects.Create(ServiceObject);
            folder.Add(ServiceObject);

            AddSerializeMethod();
            AddDeserializeMethod();
            
            // Simple types get no DeserializeArray method. Every other type gets it, and every
            // type gets DeserializeTypedArray.
            if (!serializableType.IsSimpleType())
                AddDeserializeArrayMethod();

            AddDeserializeTypedArrayMethod();

            AddSerializeItemToArrayMethod();
            AddSerializeListToArrayMethod();
            AddSerializeAddToArrayMethod();

            // GetEnums is only defined for enum types, since ExecuteGetEnums enumerates
            // Enum.GetValues of the resolved type.
            if (serializableType.IsEnum)
                AddGetEnums();

            return ServiceObject;
        }

        /// <summary>
        /// Adds the Serialization Http Header Service Object.
        /// </summary>
        /// <param name="serviceInstance">The Service Instance where the Service Object will be added.</param>
        /// <param name="folder"></param>
        public void AddHttpHeaderServiceObjects(ServiceInstance serviceInstance, ServiceFolder folder)
        {
            // A convenience wrapper for the HttpHeader type. The created or reused ServiceObject
            // is not returned to the caller, but it remains available through the ServiceObject
            // property.
            AddServiceObject(serviceInstance, typeof(HttpHeader), folder);
        }

        /// <summary>
        /// Adds the Serialization Username Token Service Object.
        /// </summary>
        /// <param name="serviceInstance">The Service Instance where the Service Object will be added.</param>
        /// <param name="folder"></param>
        public void AddUsernameTokenServiceObjects(ServiceInstance serviceInstance, ServiceFolder folder)
        {
            // The same wrapper pattern as for HttpHeader, here for the UsernameToken type.
            AddServiceObject(serviceInstance, typeof(UsernameToken), folder);
        }

        /// <summary>
        /// Executes the specified Service Object Method.
        /// </summary>
        /// <param name="method">The Service Object Method to Execute.</param>
        public void Execute(Method method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            // Method, ServiceObject and SerializableType are all overwritten here, so an instance
            // last used by AddServiceObject can be reused to execute any method of any
            // serialization object.
            Method = method;
            ServiceObject = method.GetServiceObject();
            SerializableType = ServiceObject.GetResolvedType(EndpointFormatter);

            // The names matched here are the Name values given in the Add helpers. A method with
            // any other name falls through the switch and does nothing.
            switch (method.Name)
            {
                case "Serialize":
                    ExecuteSerialize();
                    break;
                case "Deserialize":
                    ExecuteDeserialize();
                    break;
                case "DeserializeArray":
                    ExecuteDeserializeArray(false);
                    break;
                case "DeserializeTypedArray":
                    ExecuteDeserializeArray(true);
                    break;
                case "SerializeItemToArray":
                    ExecuteSerializeItemToArray();
                    break;
                case "SerializeAddItemToArray":
                    ExecuteSerializeAddItemToArray();
                    break;
                case "SerializeListToArray":
                    ExecuteSerializeListToArray();
                    break;
                case "GetEnums":
                    ExecuteGetEnums();
                    break;
            }
        }

        /// <summary>
        /// Defines a List method that takes one serialized array string and returns each element as
        /// its own serialized string, in the SerializedItem property.
        /// </summary>
        private void AddDeserializeArrayMethod()
        {
            var method = new Method
            {
                Type = MethodType.List,
                Name = "DeserializeArray",
                MetaData = { DisplayName = Resources.DeserializeArray_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddInputProperty(method, EndpointPropertyType.SerializedArray);
            AddReturnProperty(method, EndpointPropertyType.SerializedItem);
        }

        /// <summary>
        /// Defines a Read method that turns one serialized string back into a value. The return
        /// shape depends on the type: an enum or simple type gives one ItemValue property, any
        /// other type gives one return property per member, taken from AddReturnProperties.
        /// </summary>
        private void AddDeserializeMethod()
        {
            var method = new Method
            {
                Type = MethodType.Read,
                Name = "Deserialize",
                MetaData = { DisplayName = Resources.Deserialize_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddInputProperty(method, EndpointPropertyType.SerializedItem);

            if (SerializableType.IsEnum || SerializableType.IsSimpleType())
                AddReturnProperty(method, EndpointPropertyType.ItemValue);
            else
                method.AddReturnProperties(EndpointFormatter, SerializableType);
        }

        /// <summary>
        /// Works like AddDeserializeMethod but as a List method that takes a serialized array, so
        /// each element of the array becomes a row with the typed return properties.
        /// </summary>
        private void AddDeserializeTypedArrayMethod()
        {
            var method = new Method
            {
                Type = MethodType.List,
                Name = "DeserializeTypedArray",
                MetaData = { DisplayName = Resources.DeserializeTypedArray_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddInputProperty(method, EndpointPropertyType.SerializedArray);

            if (SerializableType.IsEnum || SerializableType.IsSimpleType())
                AddReturnProperty(method, EndpointPropertyType.ItemValue);
            else
                method.AddReturnProperties(EndpointFormatter, SerializableType);
        }

        /// <summary>
        /// Defines a List method with no inputs that returns, for each enum member, its serialized
        /// form, its name and its integer value.
        /// </summary>
        private void AddGetEnums()
        {
            var method = new Method
            {
                Type = MethodType.List,
                Name = "GetEnums",
                MetaData = { DisplayName = Resources.GetEnums_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddReturnProperty(method, EndpointPropertyType.SerializedItem);
            AddReturnProperty(method, EndpointPropertyType.EnumName);
            AddReturnProperty(method, EndpointPropertyType.EnumValue);
        }

        /// <summary>
        /// Adds one input property per valid member of the type, as found by GetComplexType and
        /// then GetValidProperties. If no call to AddInputProperty returns a property, the method
        /// is removed from the service object again.
        /// </summary>
        private void AddInputProperties(Method method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            var containedProperties = SerializableType.GetComplexType().GetValidProperties(EndpointFormatter);
            var hasNoInputProperties = true;

            foreach (var containedProperty in containedProperties)
            {
                var inputProperty = method.AddInputProperty(EndpointFormatter, containedProperty);
                // The flag turns false at the first non-null property and stays false. For
                // example, three members where only the second yields a property still keep the
                // method.
                if (hasNoInputProperties && inputProperty != null)
                    hasNoInputProperties = false;
            }

            if (hasNoInputProperties)
                ServiceObject.Methods.Remove(method);
        }

        /// <summary>
        /// The name check keeps one property from being listed twice among a method's inputs if the
        /// same endpoint property type is requested again.
        /// </summary>
        private Property AddInputProperty(Method method, EndpointPropertyType endpointPropertyType)
        {
            var property = AddProperty(method, endpointPropertyType);

            if (!method.InputProperties.Contains(property.Name))
                method.InputProperties.Add(property);

            return property;
        }

        /// <summary>
        /// Chooses the .NET element type and SoType for an endpoint property. Serialized forms are
        /// always string and Text. ItemValue takes the serializable type and its mapped SoType,
        /// EnumName is a string stored as Memo, and EnumValue is an int.
        /// </summary>
        private Property AddProperty(Method method, EndpointPropertyType endpointPropertyType)
        {
            // These defaults apply to any endpoint property type not listed in the switch.
            var elementType = typeof(string);
            var soType = SoType.Text;

            switch (endpointPropertyType)
            {
                case EndpointPropertyType.SerializedItem:
                case EndpointPropertyType.SerializedArray:
                case EndpointPropertyType.SerializedList:
                    elementType = typeof(string);
                    soType = SoType.Text;
                    break;
                case EndpointPropertyType.ItemValue:
                    elementType = SerializableType;
                    soType = elementType.GetSoType();
                    break;
                case EndpointPropertyType.EnumName:
                    elementType = typeof(string);
                    soType = SoType.Memo;
                    break;
                case EndpointPropertyType.EnumValue:
                    elementType = typeof(int);
                    soType = elementType.GetSoType();
                    break;
            }

            return method.AddProperty(EndpointFormatter, endpointPropertyType, elementType, soType);
        }

        /// <summary>
        /// Mirrors AddInputProperty for return properties, using the same duplicate check on the
        /// property name.
        /// </summary>
        private Property AddReturnProperty(Method method, EndpointPropertyType endpointPropertyType)
        {
            var serviceProperty = AddProperty(method, endpointPropertyType);

            if (!method.ReturnProperties.Contains(serviceProperty.Name))
                method.ReturnProperties.Add(serviceProperty);

            return serviceProperty;
        }

        /// <summary>
        /// Defines an Execute method that appends one item to an existing serialized array and
        /// returns the longer array.
        /// </summary>
        private void AddSerializeAddToArrayMethod()
        {
            var method = new Method
            {
                Type = MethodType.Execute,
                Name = "SerializeAddItemToArray",
                MetaData = { DisplayName = Resources.SerializeAddItemToArray_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            var serializedArray = AddReturnProperty(method, EndpointPropertyType.SerializedArray);
            // The SerializedArray property is added to both the returns and the inputs. The caller
            // passes the current array in, and the same property carries the extended array back
            // out.
            method.InputProperties.Add(serializedArray);

            // The item to append is supplied either as one ItemValue or as one input per member of
            // a complex type.
            if (SerializableType.IsEnum || SerializableType.IsSimpleType())
                AddInputProperty(method, EndpointPropertyType.ItemValue);
            else
                AddInputProperties(method);
        }

        /// <summary>
        /// Defines an Execute method that wraps one item, given through the input properties, into
        /// a serialized one-element array.
        /// </summary>
        private void AddSerializeItemToArrayMethod()
        {
            var method = new Method
            {
                Type = MethodType.Execute,
                Name = "SerializeItemToArray",
                MetaData = { DisplayName = Resources.SerializeItemToArray_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddReturnProperty(method, EndpointPropertyType.SerializedArray);

            if (SerializableType.IsEnum || SerializableType.IsSimpleType())
                AddInputProperty(method, EndpointPropertyType.ItemValue);
            else
            {
                AddInputProperties(method);

                // For complex types, a method that ends up with no inputs has nothing to build an
                // item from, so it is removed.
                if (method.InputProperties.Count == 0)
                    ServiceObject.Methods.Remove(method);
            }
        }

        /// <summary>
        /// Defines a Read method that converts a serialized List of the type into a serialized
        /// array of the same elements.
        /// </summary>
        private void AddSerializeListToArrayMethod()
        {
            var method = new Method
            {
                Type = MethodType.Read,
                Name = "SerializeListToArray",
                MetaData = { DisplayName = Resources.SerializeListToArray_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddInputProperty(method, EndpointPropertyType.SerializedList);
            AddReturnProperty(method, EndpointPropertyType.SerializedArray);
        }
        
        /// <summary>
        /// Defines a Read method that builds one item from the input properties and returns it as a
        /// serialized string. As with SerializeItemToArray, a complex type with no usable members
        /// gets no Serialize method.
        /// </summary>
        private void AddSerializeMethod()
        {
            var method = new Method
            {
                Type = MethodType.Read,
                Name = "Serialize",
                MetaData = { DisplayName = Resources.Serialize_Method_DisplayName }
            };
            method.AddEndpointMethodType(EndpointMethodType.Serialization);
            ServiceObject.Methods.Create(method);

            AddReturnProperty(method, EndpointPropertyType.SerializedItem);

            if (SerializableType.IsSimpleType() || SerializableType.IsEnum)
                AddInputProperty(method, EndpointPropertyType.ItemValue);
            else
            {
                AddInputProperties(method);

                if (method.InputProperties.Count == 0)
                    ServiceObject.Methods.Remove(method);
            }
        }

        /// <summary>
        /// Deserializes the SerializedItem input into the resolved type and spreads the result over
        /// the method's return properties as a single row.
        /// </summary>
        private void ExecuteDeserialize()
        {
            var serializedItemProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedItem);
            var deserializedItem = SerializableType.GetDeserializedItem(EndpointFormatter, serializedItemProperty.GetFormattedValue());
            // If the formatter yields null, the method returns before the result table is
            // initialised, so no row is produced.
            if (deserializedItem == null)
                return;
            // The assembly-qualified names must match exactly. A value of a different type, even a
            // derived one, goes to RaiseDeserializeException with the expected type.
            if (SerializableType.AssemblyQualifiedName != deserializedItem.GetType().AssemblyQualifiedName)
                deserializedItem.GetType().RaiseDeserializeException(SerializableType);

            // The result table is initialised first, the return properties are filled from the
            // item next, and only then are they bound as a row. Binding before populating would
            // record the old values.
            ServiceObject.Properties.InitResultTable();
            Method.PopulatePropertyValues(EndpointFormatter, Method.GetMethodInfoReturnTypeProperty(), deserializedItem);
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Serves both DeserializeArray, where typed is false, and DeserializeTypedArray, where
        /// typed is true. Both deserialize the SerializedArray input as an array of the resolved
        /// type.
        /// </summary>
        private void ExecuteDeserializeArray(bool typed)
        {
            var serializedArrayProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedArray);
            var serializableType = ServiceObject.GetResolvedType(EndpointFormatter);
            var serializedArrayType = serializableType.GetArrayType();

            var deserializedItem = serializedArrayType.GetDeserializedItem(EndpointFormatter, serializedArrayProperty.GetFormattedValue()) as IEnumerable;
            if (deserializedItem == null)
                return;

            var elementType = deserializedItem.GetType().GetArrayOrEnumerableElementType();
            // The element type of the result must be the resolved type or a type it can be
            // assigned to. For example, an object[] passes for any resolved type, while a string[]
            // does not pass when the resolved type is int.
            if (elementType == null || !elementType.IsAssignableFrom(serializableType))
                deserializedItem.GetType().RaiseDeserializeException(serializedArrayType);

            if (typed)
            {
                ServiceObject.Properties.InitResultTable();
                // Each element is populated and then bound, so an array of three items gives three
                // result rows.
                foreach (var item in deserializedItem)
                {
                    Method.PopulatePropertyValues(EndpointFormatter, Method.GetMethodInfoReturnTypeProperty(), item);
                    ServiceObject.Properties.BindPropertiesToResultTable();
                }
            }
            else
            {
                // Without typing, the elements go to PopulateList on the SerializedItem property
                // instead of into typed columns.
                var serializedItemProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedItem);
                serializedItemProperty.PopulateList(EndpointFormatter, deserializedItem);
            }
        }

        /// <summary>
        /// Produces one result row per value returned by Enum.GetValues, with the name, integer
        /// value and serialized form all set before each row is bound.
        /// </summary>
        private void ExecuteGetEnums()
        {
            var enumType = ServiceObject.GetResolvedType(EndpointFormatter);

            var enumNameProperty = ServiceObject.GetProperty(EndpointPropertyType.EnumName);
            var enumValueProperty = ServiceObject.GetProperty(EndpointPropertyType.EnumValue);
            var serializedItemProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedItem);

            ServiceObject.Properties.InitResultTable();
            foreach (var enumValue in Enum.GetValues(enumType))
            {
                enumNameProperty.Value = Enum.GetName(enumType, enumValue);
                // The value is converted to int, so enums whose underlying type is not int, for
                // example long or byte, are listed as well when their values fit in an int.
                enumValueProperty.Value = Convert.ToInt32(enumValue);
                // The serialized form uses the same formatter as Serialize, so a value from this
                // column can be passed straight into Deserialize.
                serializedItemProperty.Value = enumType.GetSerializedItem(EndpointFormatter, enumValue);

                ServiceObject.Properties.BindPropertiesToResultTable();
            }
        }

        /// <summary>
        /// Builds an item from the input properties and returns its serialized string as the single
        /// result row.
        /// </summary>
        private void ExecuteSerialize()
        {
            //* Get the serialized instance supplied from the Service Object Property.
            var serializableItemInstance = GetItemInstanceFromInputProperties();
            // A null item returns before the result table is initialised, so the caller gets no
            // row.
            if (serializableItemInstance == null)
                return;

            var serializableType = ServiceObject.GetResolvedType(EndpointFormatter);
            // The resolved type is passed along with the instance, so serialization uses the
            // declared type rather than the runtime type of the instance.
            var serializedItemString = EndpointFormatter.Serialize(serializableItemInstance, serializableType);

            var serializedItemProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedItem);
            serializedItemProperty.Value = serializedItemString;

            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Appends one item to the array held in the SerializedArray property. The existing array
        /// is deserialized, copied into an array one element longer, the new item is placed last,
        /// and the result is serialized back into the same property.
        /// </summary>
        private void ExecuteSerializeAddItemToArray()
        {
            var serializedArrayProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedArray);

            var arrayItemInstance = GetItemInstanceFromInputProperties();
            if (arrayItemInstance == null)
                return;

            var elementType = ServiceObject.GetResolvedType(EndpointFormatter);
            // The empty array serves two roles: its type is the one the stored string is
            // deserialized into, and it is the starting array when there is nothing to
            // deserialize.
            var defaultArrayInstance = Array.CreateInstance(elementType, 0);

            Array newArrayInstance;
            var serializedArrayValue = serializedArrayProperty.GetFormattedValue();
            // A null serialized value starts from the empty array. For example, appending to
            // nothing yields an array of length 1 holding only the new item.
            if (serializedArrayValue != null)
            {
                var deserializedItem = defaultArrayInstance.GetType().GetDeserializedItem(EndpointFormatter, serializedArrayValue);
                // The deserialized value must be exactly an array of the resolved type, and a
                // different type goes to RaiseDeserializeException. A null result falls back to
                // the empty array on the next line.
                if (deserializedItem != null && defaultArrayInstance.GetType() != deserializedItem.GetType())
                    deserializedItem.GetType().RaiseDeserializeException(defaultArrayInstance.GetType());
                newArrayInstance = deserializedItem as Array ?? defaultArrayInstance;
            }
            else
                newArrayInstance = defaultArrayInstance;

            // ReSharper disable PossibleNullReferenceException
            var combinedArray = Array.CreateInstance(elementType, newArrayInstance.Length + 1);
            // Existing elements keep their positions. With two existing items at indexes 0 and 1,
            // the combined array has length 3 and the new item goes to index 2.
            for (var index = 0; index < newArrayInstance.Length; index++)
                combinedArray.SetValue(newArrayInstance.GetValue(index), index);
            combinedArray.SetValue(arrayItemInstance, newArrayInstance.Length);
            // Writing the result back into the input property makes the extended array the
            // method's returned value.
            serializedArrayProperty.Value = EndpointFormatter.Serialize(combinedArray, combinedArray.GetType());
            // ReSharper restore PossibleNullReferenceException

            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Builds one item from the inputs, places it in an array of length 1 of the resolved type,
        /// and returns that array serialized through SerializedArray.
        /// </summary>
        private void ExecuteSerializeItemToArray()
        {
            var itemInstance = GetItemInstanceFromInputProperties();

            if (itemInstance == null)
                return;
            
            // The array element type is the resolved type rather than the runtime type of the
            // item, so the serialized array type matches what DeserializeArray expects for this
            // object.
            var arrayInstance = Array.CreateInstance(ServiceObject.GetResolvedType(EndpointFormatter), 1);
            arrayInstance.SetValue(itemInstance, 0);

            var serializedArrayProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedArray);
            serializedArrayProperty.Value = EndpointFormatter.Serialize(arrayInstance, arrayInstance.GetType());

            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Converts a serialized List of the resolved type into a serialized array, copying
        /// elements in order. A list of three items, for example, becomes an array of length 3.
        /// </summary>
        private void ExecuteSerializeListToArray()
        {
            var serializedListProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedList);
            var elementType = ServiceObject.GetResolvedType(EndpointFormatter);

            // For a resolved type of int, listType is List<int>, and the serialized list must
            // deserialize to exactly that type.
            var listType = typeof(List<>).MakeGenericType(new[] { elementType });  
            var deserializedList = listType.GetDeserializedItem(EndpointFormatter, serializedListProperty.GetFormattedValue());
            if (deserializedList == null)
                return;
            // An exact type comparison is used, so a derived list type or a list of another
            // element type goes to RaiseDeserializeException.
            if (listType != deserializedList.GetType())
                deserializedList.GetType().RaiseDeserializeException(listType);

            // List<T> implements the non-generic IList, which allows index access and Count
            // without knowing T at compile time.
            var iList = deserializedList as IList;
            // ReSharper disable PossibleNullReferenceException
            var arrayInstance = Array.CreateInstance(elementType, iList.Count);
            // ReSharper restore PossibleNullReferenceException

            for (var index = 0; index < iList.Count; index++)
                arrayInstance.SetValue(iList[index], index);

            // As in the other serializing routines, the array is passed to the formatter with its
            // own array type.
            var serializedArrayProperty = ServiceObject.GetProperty(EndpointPropertyType.SerializedArray);
            serializedArrayProperty.Value = EndpointFormatter.Serialize(arrayInstance, arrayInstance.GetType());

            ServiceObject.Properties.InitResultTable();
            ServiceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Creates the item that the Serialize and array-building methods work on, by passing
        /// GetDeserializedInstance either the preset SerializableTypeInstance, when one has been
        /// assigned, or the resolved type of the service object.
        /// </summary>
        private object GetItemInstanceFromInputProperties()
        {
            // Serializable type reference available, so populate with this instance.
            if (SerializableTypeInstance != null)     
                return ServiceObject.GetDeserializedInstance(EndpointFormatter, SerializableTypeInstance);

            // No instance ref available, so build the instance from the resolved type.
            var instanceType = ServiceObject.GetResolvedType(EndpointFormatter);
            return ServiceObject.GetDeserializedInstance(EndpointFormatter, instanceType);
        }
    }
}
