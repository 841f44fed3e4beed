/*
 * Models a named setting with a description, a value and a UTC-normalized LastModified, and builds
 * it from the current row of a data reader.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    public class Setting : DataModelBase
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The reader must be on a row, and every column is read by name; a NULL Description or
        /// Value makes GetString throw.
        /// </summary>
        internal static Setting MapToDataModel(IDataReader reader)
        {
            if (reader == null)
                return null;

            var dataModel = new Setting
            {
                Name = reader.GetString(reader.GetOrdinal("Name")),
                Description = reader.GetString(reader.GetOrdinal("Description")),
                Value = reader.GetString(reader.GetOrdinal("Value")),
                LastModified = reader.GetDateTime(reader.GetOrdinal("LastModified"))
            };

            return dataModel;
        }
    }
}
