using System;
using System.Data;
using System.IO;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using Newtonsoft.Json;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using RestSharp;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
   
    internal class ServiceObjectHelper : IServiceObjectHelper
    {

        /// <summary>
        /// Converts a object derived from <see cref="IDescribableServiceObject"/> interface to a DataTable
        /// </summary>
        /// <param name="obj">The object to convert</param>
        /// <returns>The new <see cref="DataTable">DataTable</see> from parameter</returns>
        public DataTable ConvertServiceObjectToDataTable(IDescribableServiceObject obj)
        {
            return obj == null ? null : ConvertServiceObjectToDataTable(new[] { obj }, false);
        }

        /// <summary>
        /// Converts a list of objects derived from <see cref="IDescribableServiceObject"/> interface to a DataTable
        /// </summary>
        /// <param name="serviceObjects">The list of objects to convert</param>
        /// <param name="overrideObjectToString">Whether columns of object type become string columns</param>
        /// <returns>The new <see cref="DataTable">DataTable</see> from parameter</returns>
        public DataTable ConvertServiceObjectToDataTable(IDescribableServiceObject[] serviceObjects, bool overrideObjectToString = false)
        {
            if (serviceObjects == null || serviceObjects.Length == 0)
            {
                return null;
            }
            // Columns come from the first element's runtime type only, so every element is
            // expected to share that type; another type whose property is missing from it fails in
            // GetValue.
            var properties = serviceObjects[0].GetType().GetProperties();
            var data = new DataTable();
            foreach (var prop in properties)
            {
                // DataTable columns cannot be nullable types, so a long? property becomes a long
                // column and null values are left unset in the row.
                var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                // Object-typed properties such as Tags or Properties may hold arrays or JSON
                // tokens; turning them into string columns lets the platform consume them as text.
                if (overrideObjectToString && type == typeof(object))
                {
                    type = typeof(string);
                }
                data.Columns.Add(prop.Name.ToK2SystemName(), type);
            }

            foreach (var soObj in serviceObjects)
            {
                var row = data.NewRow();
                var nullRow = true;
                foreach (var prop in properties)
                {
                    var val = prop.GetValue(soObj);
                    if (val == null)
                        continue;

                    // Only non-nullable, non-object properties are converted to their declared
                    // type; nullable and object values are stored as they are.
                    var value = prop.PropertyType != typeof(object) && Nullable.GetUnderlyingType(prop.PropertyType) == null ? Convert.ChangeType(val, prop.PropertyType) : val;
                    row[prop.Name.ToK2SystemName()] = value;
                    if (value != null)
                    {
                        nullRow = false;
                    }
                }

                // Rows whose properties are all null are dropped, so the table can hold fewer rows
                // than the input, or none.
                if (!nullRow) 
                {
                    data.Rows.Add(row);
                }              
            }
            return data;
        }

        /// <summary>
        /// Extracts binary content from the 'content' element contained in the file Data XML
        /// </summary>
        /// <param name="fileData">The XML file data</param>
        /// <returns>The extracted binary data</returns>
        public byte[] ExtractFileContentToByteArray(string fileData)
        {
            if (string.IsNullOrWhiteSpace(fileData))
            {
                throw new ArgumentNullException(nameof(fileData));
            }

            byte[] bytesData = null;
            using (XmlReader reader = XmlReader.Create(new StringReader(fileData)))
            {
                // Every content element is read, and the last one wins.
                while (reader.ReadToFollowing("content"))
                {
                    var base64String = reader.ReadElementContentAsString();
                    // An empty content element or the literal marker "scnull" yields an empty
                    // array, not null; otherwise the text must be valid Base64 or FormatException
                    // is thrown.
                    bytesData = string.IsNullOrEmpty(base64String) || base64String.Equals("scnull") ? new byte[0] : Convert.FromBase64String(base64String);
                }
            }
            // Null when the XML holds no content element at all.
            return bytesData;
        }

        /// <summary>
        /// Combines two <see cref="IDescribableServiceObject"/> instances together combining the two into one
        /// </summary>
        /// <param name="outputValues">OutputValue instance</param>
        /// <param name="inputValues">InputValue instance</param>
        public void UpdateProps(IDescribableServiceObject outputValues, IDescribableServiceObject inputValues)
        {
            // Fills only the blanks: an input value is copied when it is non-empty and the output
            // value is null or whitespace. Checks use ToString, so a false bool or a zero number
            // counts as present and is never overwritten.
            foreach (var property in outputValues.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var value = property.GetValue(inputValues);
                if (string.IsNullOrWhiteSpace(value?.ToString())) continue;
                var currentValue = property.GetValue(outputValues)?.ToString();
                if (string.IsNullOrWhiteSpace(currentValue))
                {
                    property.SetValue(outputValues, value);
                }
            }
        }

        public T DeserializeResponse<T>(T obj, IRestResponse response) where T : IDescribableServiceObject
        {
            response.CheckNull(nameof(response));
            // The deserialized response is the base object; values from the request object only
            // fill properties the response left empty.
            var outputObject = JsonConvert.DeserializeObject<T>(response.Content);
            UpdateProps(outputObject, obj);
            return outputObject;
        }

        public T[] DeserializeResponseForList<T>(IRestResponse response) where T : IDescribableServiceObject
        {
            response.CheckNull(nameof(response));
            return JsonConvert.DeserializeObject<T[]>(response.Content);
        }
    }
}
