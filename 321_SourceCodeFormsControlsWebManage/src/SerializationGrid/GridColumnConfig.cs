/*
 * Describes one column of the serialization grid and converts lists of these to and from JSON with
 * JavaScriptSerializer, whose public property names become the JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack.SerializationGrid
{
    public class GridColumnConfig
    {
        #region Properties
        public string ColumnName { get; set; }
        public bool Visible { get; set; }
        public bool ReadOnly { get; set; }
        public bool Sortable { get; set; }
        public string DisplayName { get; set; }
        public string Width { get; set; }
        public string Format { get; set; }
        public string Type { get; set; }
        #endregion

        #region Statics
        /// <summary>
        /// Any parse or conversion exception is swallowed and null is returned, so callers must
        /// check for null rather than catch errors.
        /// </summary>
        public static IList<GridColumnConfig> DeserializeArray(string jsonValue)
        {
            IList<GridColumnConfig> temp = null;
            try
            {
                temp = new JavaScriptSerializer().Deserialize<IList<GridColumnConfig>>(jsonValue);
            }
            catch( Exception ex) { }
            return temp;
        }

        /// <summary>
        /// A serializer exception is swallowed and yields null instead of a JSON string.
        /// </summary>
        public static string SerializeArray(IList<GridColumnConfig> value)
        {
            string temp = null;
            try
            {
                temp = new JavaScriptSerializer().Serialize(value);
            }
            catch( Exception ex) { }
            return temp;
        }

        #endregion
    }
}
