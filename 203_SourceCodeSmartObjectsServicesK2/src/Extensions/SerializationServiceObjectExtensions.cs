/*
 * Adds a SerializeRemoveFromArray list method to a serialization service object and runs it,
 * handing every other method to the object's own Execute. AddExtraArrayMethods must run while the
 * service object is being described, so that the method and its properties exist when
 * ExecuteMethod dispatches by name at call time. The input and return properties are created
 * through AddProperty, which picks a CLR type and SoType for each kind of endpoint property.
 * DataSetCollection serves as both an input and the return, so the filtered array overwrites the
 * input value.
 */
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class SerializationServiceObjectExtensions
    {
        #region ExecuteMethod
        public static void AddExtraArrayMethods(this SerializationServiceObject serializationServiceObject)
        {
            AddSerializeRemoveFromArray(serializationServiceObject);
        }

        /// <summary>
        /// Dispatch is by exact, case-sensitive name, so this string must match the one given in
        /// AddSerializeRemoveFromArray.
        /// </summary>
        public static void ExecuteMethod(this SerializationServiceObject serializationServiceObject, Method method)
        {
            var name = method.Name;
            if (name == "SerializeRemoveFromArray")
            {
                ExecuteSerializeRemoveFromArrayMethod(serializationServiceObject);
            }
            else
            {
                serializationServiceObject.Execute(method);

                // When a Read method leaves the package's ResultTable null after Execute, a result
                // table is initialised from the service object's properties.
                if (method.GetServiceInstance().Parent.ServicePackage.ResultTable == null && method.Type == MethodType.Read)
                {
                    method.GetServiceObject().Properties.InitResultTable();
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Adds the property to the method's inputs only when no input of that name is present, so
        /// repeated calls do not duplicate it.
        /// </summary>
        private static Property AddInputProperty(this SerializationServiceObject serializationServiceObject, Method method, EndpointPropertyType endpointPropertyType)
        {
            var property = serializationServiceObject.AddProperty(method, endpointPropertyType);
            if (!method.InputProperties.Contains(property.Name))
            {
                method.InputProperties.Add(property);
            }
            return property;
        }

        private static Property AddProperty(this SerializationServiceObject serializationServiceObject, Method method, EndpointPropertyType endpointPropertyType)
        {
            // Kinds not listed in the switch keep the string and Text defaults. SerializableType
            // takes the object's own type and its SoType, and SerializationType is an int.
            var dataType = typeof(string);
            var soType = SoType.Text;
            switch (endpointPropertyType)
            {
                case EndpointPropertyType.SerializedData:
                case EndpointPropertyType.DataSetCollection:
                case EndpointPropertyType.DataType:
                    dataType = typeof(string);
                    soType = SoType.Text;
                    break;
                case EndpointPropertyType.SerializableType:
                    dataType = serializationServiceObject.SerializableType;
                    soType = serializationServiceObject.SerializableType.GetSoType();
                    break;
                case EndpointPropertyType.Temporary:
                    dataType = typeof(string);
                    soType = SoType.Memo;
                    break;
                case EndpointPropertyType.SerializationType:
                    dataType = typeof(int);
                    soType = dataType.GetSoType();
                    break;
            }

            return method.AddProperty(serializationServiceObject.EndpointFormatter, endpointPropertyType, dataType, soType);
        }

        private static Property AddReturnProperty(this SerializationServiceObject serializationServiceObject, Method method, EndpointPropertyType endpointPropertyType)
        {
            var property = serializationServiceObject.AddProperty(method, endpointPropertyType);
            if (!method.ReturnProperties.Contains(property.Name))
            {
                method.ReturnProperties.Add(property);
            }
            return property;
        }

        /// <summary>
        /// Creates a List method with two inputs: SerializedData holds the items to remove and
        /// DataSetCollection holds the source array. It returns DataSetCollection, which carries
        /// the filtered array.
        /// </summary>
        private static void AddSerializeRemoveFromArray(this SerializationServiceObject serializationServiceObject)
        {
            var method = new Method();
            method.Type = MethodType.List;
            method.Name = "SerializeRemoveFromArray";
            method.MetaData.DisplayName = Resources.SerializeRemoveFromArray_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.List);
            serializationServiceObject.ServiceObject.Methods.Add(method);

            serializationServiceObject.AddInputProperty(method, EndpointPropertyType.SerializedData);
            serializationServiceObject.AddInputProperty(method, EndpointPropertyType.DataSetCollection);
            serializationServiceObject.AddReturnProperty(method, EndpointPropertyType.DataSetCollection);
        }

        /// <summary>
        /// Removes from the input array every element equal to any item in SerializedData and keeps
        /// the rest in order, so input [1,2,2,3] with remove [2] gives [1,3]. Each element is
        /// compared with each remove item through AreEqualObjects, so the cost grows with the
        /// product of both lengths.
        /// </summary>
        private static void ExecuteSerializeRemoveFromArrayMethod(this SerializationServiceObject serializationServiceObject)
        {
            var inputArrayProperty = serializationServiceObject.ServiceObject.GetProperty(EndpointPropertyType.DataSetCollection);
            var inputRemoveArrayProperty = serializationServiceObject.ServiceObject.GetProperty(EndpointPropertyType.SerializedData);

            var type = serializationServiceObject.ServiceObject.GetResolvedType(serializationServiceObject.EndpointFormatter);

            // The zero-length array is used only for its type, T[], which is needed to deserialize
            // the input and to check the result.
            var array = System.Array.CreateInstance(type, 0);
            var inputArrayObject = inputArrayProperty.GetFormattedValue();
            // If either input is null, the method returns at once without changing any property or
            // initialising a result table.
            if (inputArrayObject == null)
                return;
            var removeArrayObject = inputRemoveArrayProperty.GetFormattedValue();
            if (removeArrayObject == null)
                return;
            var removeArraySerialized = removeArrayObject.ToString();
            var deserializedArray = array.GetType().GetDeserializedItem(serializationServiceObject.EndpointFormatter, inputArrayObject);

            // A deserialized value of any type other than T[] is passed to
            // RaiseDeserializeException with the expected array type.
            if (array.GetType() != deserializedArray.GetType())
                deserializedArray.GetType().RaiseDeserializeException(array.GetType());

            var inputArray = deserializedArray as System.Array;
            // The remove value is deserialized with DeserializeItemToArray and is then read by
            // index as an array.
            var removeSingleArray = TypeExtensions.DeserializeItemToArray(type, serializationServiceObject.EndpointFormatter, removeArraySerialized);

            // A List of the element type collects the kept items, so the serialized output keeps
            // the element type rather than object.
            var outArray = System.Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as IList;
            for (int i = 0; i < inputArray.Length; i++)
            {
                var inArrayObject = inputArray.GetValue(i);
                bool found = false;
                for (int j = 0; j < removeSingleArray.Length; j++)
                {
                    var removeObject = removeSingleArray.GetValue(j);
                    if (type.AreEqualObjects(serializationServiceObject.EndpointFormatter, removeObject, inArrayObject))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    outArray.Add(inArrayObject);
            }

            var outputSingleArray = outArray.ConvertEnumerableToArray();
            // The filtered array replaces the DataSetCollection value, which is also the method's
            // return property. InitResultTable and BindPropertiesToResultTable follow so that this
            // value reaches the result.
            inputArrayProperty.Value = serializationServiceObject.EndpointFormatter.Serialize(outputSingleArray, outputSingleArray.GetType());
            serializationServiceObject.ServiceObject.Properties.InitResultTable();
            serializationServiceObject.ServiceObject.Properties.BindPropertiesToResultTable();
        }
        #endregion
    }
}
