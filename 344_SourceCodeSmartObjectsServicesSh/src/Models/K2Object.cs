using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System.Dynamic;
using System.IO;
using System.ComponentModel;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    /// <summary>
    /// This class give us the ability to have unknown properties
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class K2Object : IK2Object, IEnumerable
    {
        /// <summary>
        /// list of properties using key-value store
        /// </summary>
        [JsonProperty]
        private IDictionary<string, object> _properties;

        /// <summary>
        /// default constructor that initializes a new instance of the 
        /// K2Object class and initializes the properties
        /// </summary>
        public K2Object()
        {
            // An ExpandoObject holds the properties; its indexer getter throws for a missing key,
            // and its keys match case-sensitively.
            _properties = new ExpandoObject();
        }

        /// <summary>
        /// gets the value associated with the specified property name
        /// </summary>
        /// <param name="propertyName">the name of the property whose value to get</param>
        /// <returns></returns>
        public Object GetProperty(String propertyName)
        {
            // Unlike the generic overload, this lookup is exact-case and throws on an absent name
            // as well as on a null value.
            object result = _properties[propertyName];

            if (result == null) throw new NullReferenceException(propertyName);

            return result;
        }

        public T GetProperty<T>(String propertyName)
        {
            // Names match case-insensitively; with several keys differing only in case the first
            // one enumerated wins.
            var poi = _properties.FirstOrDefault((p) =>
                p.Key.ToUpperInvariant().Equals(propertyName.ToUpperInvariant()));

            // A key-value pair equal to default means no property with that name was found.
            if (poi.Equals(default(KeyValuePair<string, dynamic>))) throw new NullReferenceException(propertyName);

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                // Dates are read as offsets and returned in UTC, so a value carrying an offset is
                // shifted, not stored as local time; for example 10:00+02:00 becomes 08:00 UTC.
                if (converter is DateTimeConverter)
                {
                    var offsetConverter = new DateTimeOffsetConverter();
                    var dateTimeOffset = offsetConverter.ConvertFromInvariantString(poi.Value.ToString()) as DateTimeOffset?;
                    if (!dateTimeOffset.HasValue)
                    {
                        return default(T);
                    }

                    return (T)(object)dateTimeOffset.Value.UtcDateTime;
                }

                // Values are converted from their string form with invariant culture, so decimals
                // must use a dot.
                return (T)converter.ConvertFromInvariantString(poi.Value.ToString());
            }
            catch (OverflowException)
            {
                // Out-of-range numbers are clamped instead of failing: a text containing a minus
                // sign becomes the type's minimum, anything else its maximum. Other target types
                // rethrow.
                var targetType = typeof(T);
                if (targetType == typeof(double))
                {
                    if (poi.Value.ToString().Contains('-'))
                    {
                        return (T)Convert.ChangeType(double.MinValue, typeof(T));
                    }
                    return (T)Convert.ChangeType(double.MaxValue, typeof(T));
                }
                if (targetType == typeof(int))
                {
                    if (poi.Value.ToString().Contains('-'))
                    {
                        return (T)Convert.ChangeType(int.MinValue, typeof(T));
                    }
                    return (T)Convert.ChangeType(int.MaxValue, typeof(T));
                }
                throw;
            }
        }

        public bool TryGetProperty<T>(String propertyName, out T propertyValue)
        {
            var poi = _properties.FirstOrDefault((p) =>
                p.Key.ToUpperInvariant().Equals(propertyName.ToUpperInvariant()));

            if (!poi.Equals(default(KeyValuePair<string, dynamic>)))
            {
                // Conversion errors still throw here; only an absent name returns false.
                propertyValue = GetProperty<T>(propertyName);
                return true;
            }

            propertyValue = default(T);
            return false;
        }

        /// <summary>
        /// sets the value of the specified property
        /// </summary>
        /// <param name="propertyName">the name of the property whose value to set</param>
        /// <param name="value">the value to set</param>
        public void SetProperty(String propertyName, Object value)
        {
            _properties[propertyName] = value;
        }

        /// <summary>
        /// remove the specified property
        /// </summary>
        /// <param name="propertyName">the name of the property to remove</param>
        public void RemoveProperty(String propertyName)
        {
            _properties.Remove(propertyName);
        }

        /// <summary>
        /// Adds the specified propertyName with an empty value to the K2Object collection
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void Add(Object propertyName)
        {
            // The added value is an empty string, not null, so GetProperty finds it.
            Add(propertyName.ToString(), "");
        }

        /// <summary>
        /// Adds the specified propertyName and value to the K2Object collection
        /// </summary>
        /// <param name="propertyName">the name of the property to add</param>
        /// <param name="value">the value of the property to add</param>
        public virtual void Add(String propertyName, Object value)
        {
            SetProperty(propertyName, value);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the K2Object collection
        /// </summary>
        /// <returns>An IEnumerator object that can be used to iterate through the collection</returns>
        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        /// <summary>
        /// Date parsing is switched off so date strings stay as written and are only converted in
        /// GetProperty.
        /// </summary>
        public static JObject ParseJson(string json)
        {
            var textReader = new StringReader(json);
            var jsonReader = new JsonTextReader(textReader)
            {
                DateParseHandling = DateParseHandling.None
            };
            var jObject = JObject.Load(jsonReader);
            return jObject;
        }

        /// <summary>
        /// returns all properties available on this object
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, object> GetAllProperties()
        {
            // This is the live store; changes made through it affect the object.
            return _properties;
        }
    }
}
