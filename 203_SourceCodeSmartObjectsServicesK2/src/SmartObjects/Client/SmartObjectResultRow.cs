/*
 * Builds one result row from an executed SmartObject, keeping only the properties that the given
 * method lists as return properties. Each kept property is converted through SmartProperty.Convert
 * with the method passed along.
 */
using System.Collections.Generic;
using SOClient = SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Client
{
    public class SmartObjectResultRow
    {
        #region "Properties"

        public SmartProperty[] ReturnProperties { get; set; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Walks resultSmartObject.Properties in their own order and keeps those whose Name appears
        /// in method.ReturnProperties. If none match, ReturnProperties becomes an empty array
        /// rather than null.
        /// </summary>
        internal static SmartObjectResultRow Convert(SourceCode.SmartObjects.Client.SmartObject resultSmartObject, SourceCode.SmartObjects.Client.SmartMethodBase method)
        {
            var result = new SmartObjectResultRow();
            var resultSmartProperties = new List<SmartProperty>();

            foreach (SOClient.SmartProperty v in resultSmartObject.Properties)
            {
                if (method.ReturnProperties.Contains(v.Name))
                {
                    resultSmartProperties.Add(SmartProperty.Convert(v, method, false));
                }
            }

            result.ReturnProperties = resultSmartProperties.ToArray();

            return result;
        }

        #endregion
    }
}
