/*
 * Models a published object row that joins SmartObject details with its publish settings, and
 * builds one from whatever columns a data reader returns. The nullable properties stay null when
 * their column is absent or NULL.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    public class PublishedObject : DataModelBase
    {
        #region SmartObject Properties

        public Guid? SmartObjectSourceGUID { get; set; }
        public string SmartObjectSystemName { get; set; }
        public string SmartObjectDisplayName { get; set; }
        public string Category { get; set; }

        #endregion

        #region PublishedObject Properties

        public Guid? SmartObjectGUID { get; set; }
        public string SmartObjectMethod { get; set; }
        public string SmartObjectPrimaryKey { get; set; }
        public bool? ODataIsIncluded { get; set; }
        public bool? ODataIsExcluded { get; set; }
        public bool? RESTIsIncluded { get; set; }
        public bool? RESTIsExcluded { get; set; }

        #endregion

        /// <summary>
        /// Walks every column by position and matches it by name, ignoring case, so the reader may
        /// return any subset of these columns in any order, and unknown columns are ignored. NULL
        /// columns are skipped and leave the property at its default. For example, a row with
        /// SmartObjectGUID set and ODataIsIncluded NULL gives an object where only SmartObjectGUID
        /// is filled and ODataIsIncluded stays null. If LastModified is absent or NULL, the setter
        /// never runs and the value stays default(DateTime).
        /// </summary>
        internal static PublishedObject MapToDataModel(IDataReader reader)
        {
            if (reader == null)
                return null;

            var dataModel = new PublishedObject();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // Skipping here is what keeps the typed getters below from throwing on NULL
                // values.
                if (reader.IsDBNull(i))
                    continue;

                var name = reader.GetName(i);

                if (name.Equals("SmartObjectSourceGUID", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectSourceGUID = reader.GetGuid(i);

                if (name.Equals("SmartObjectSystemName", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectSystemName = reader.GetString(i);

                if (name.Equals("SmartObjectDisplayName", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectDisplayName = reader.GetString(i);

                if (name.Equals("Category", StringComparison.OrdinalIgnoreCase))
                    dataModel.Category = reader.GetString(i);

                if (name.Equals("SmartObjectGUID", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectGUID = reader.GetGuid(i);

                if (name.Equals("SmartObjectMethod", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectMethod = reader.GetString(i);

                if (name.Equals("SmartObjectPrimaryKey", StringComparison.OrdinalIgnoreCase))
                    dataModel.SmartObjectPrimaryKey = reader.GetString(i);

                if (name.Equals("ODataIsIncluded", StringComparison.OrdinalIgnoreCase))
                    dataModel.ODataIsIncluded = reader.GetBoolean(i);

                if (name.Equals("ODataIsExcluded", StringComparison.OrdinalIgnoreCase))
                    dataModel.ODataIsExcluded = reader.GetBoolean(i);

                if (name.Equals("RESTIsIncluded", StringComparison.OrdinalIgnoreCase))
                    dataModel.RESTIsIncluded = reader.GetBoolean(i);

                if (name.Equals("RESTIsExcluded", StringComparison.OrdinalIgnoreCase))
                    dataModel.RESTIsExcluded = reader.GetBoolean(i);

                if (name.Equals("LastModified", StringComparison.OrdinalIgnoreCase))
                    dataModel.LastModified = reader.GetDateTime(i);
            }

            return dataModel;
        }
    }
}
