/*
 * Carries the settings of one image request, filled from a name/value collection such as a query
 * string. SetParameters matches each name case-insensitively against this class's properties and
 * sets string and nullable decimal values. Every other name goes into smartObjectParams, which
 * LoadImageEntries later applies to the method's inputs. ToString joins the identifying fields
 * into one underscore-separated string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SourceCode.Forms.Controls.Web.ControlPack
{

    public sealed class SmartObjectImageStoreRequest
    {
        /// <summary>
        /// The reflected property list is fetched once and then shared by every instance.
        /// </summary>
        private static PropertyInfo[] _myProperties;


        public SmartObjectImageStoreRequest()
        {
            // Starts empty so that ToString and SetParameters can always use it without a null
            // check.
            smartObjectParams = new Dictionary<string, string>();
        }

        /// <summary>
        /// GUID of the SmartObject
        /// </summary>
        public string smartObjectId { get; set; }

        /// <summary>
        /// Name of the SmartObject
        /// </summary>
        public string smartObjectName { get; set; }

        /// <summary>
        /// SmartObject method
        /// </summary>
        public string smartObjectMethod { get; set; }

        /// <summary>
        /// Image column name
        /// </summary>
        public string imageProperty { get; set; }

        /// <summary>
        /// Name column name
        /// </summary>
        public string nameProperty { get; set; }

        /// <summary>
        /// ID column name
        /// </summary>
        public string idProperty { get; set; }

        /// <summary>
        /// SmartObject method parameters
        /// </summary>
        public Dictionary<string, string> smartObjectParams { get; set; }

        public string methodName { get; set; }

        /// <summary>
        /// Desired image width
        /// </summary>
        public decimal? desiredWidth { get; set; }

        /// <summary>
        /// Desired image height
        /// </summary>
        public decimal? desiredHeight { get; set; }

        public string returnValueForProperty { get; set; }


        public override string ToString()
        {
            // Example: ids "g", "m", "img", "name", "id" with no sizes and one parameter k=v give
            // "g_m_img_name_id_0_0_k:v".
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}", smartObjectId, smartObjectMethod, imageProperty, nameProperty, idProperty, desiredWidth ?? 0, desiredHeight ?? 0, string.Join("_", smartObjectParams.Select(pair => string.Format("{0}:{1}", pair.Key, pair.Value))));
        }

        /// <param name="collection"></param>
        public void SetParameters(NameValueCollection collection)
        {
            if (_myProperties == null)
                _myProperties = GetType().GetProperties();
            foreach (string paramName in collection)
            {
                // Example: "DESIREDWIDTH=16.5" sets desiredWidth to 16.5 using invariant-culture
                // parsing, and an empty value sets it to null. "Category=x" goes into
                // smartObjectParams. A name matching smartObjectParams itself is ignored, because
                // that property is neither a string nor a decimal.
                var property = _myProperties.SingleOrDefault(p => p.Name.ToUpperInvariant() == paramName.ToUpperInvariant());
                if (property == null)
                    smartObjectParams[paramName] = collection[paramName];
                else if (property.PropertyType == typeof(decimal?))
                    property.SetValue(this, string.IsNullOrEmpty(collection[paramName]) ? (decimal?)null : decimal.Parse(collection[paramName], CultureInfo.InvariantCulture));
                else if (property.PropertyType == typeof(string))
                    property.SetValue(this, collection[paramName]);
            }
        }
    }
}
