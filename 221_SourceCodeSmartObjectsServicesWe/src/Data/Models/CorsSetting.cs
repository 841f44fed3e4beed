/*
 * Models one CORS setting row, compares settings by their data fields, and builds an instance from
 * the current row of a data reader.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    public class CorsSetting : DataModelBase
    {
        public int Id { get; set; }
        public byte CorsTypeId { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Only Id, CorsTypeId and Value are compared; two settings that differ only in
        /// LastModified or ClearProperties are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is CorsSetting setting) &&
                   setting.Id == Id &&
                   setting.CorsTypeId == CorsTypeId &&
                   setting.Value == Value;
        }

        /// <summary>
        /// A constant hash keeps the Equals contract for any field values; hash-based collections
        /// then rely on Equals for every comparison.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// The reader must already be on a row. Columns are found by name, and a NULL in any of
        /// them makes the typed getter throw. LastModified goes through the base setter, so it is
        /// normalized with EnsureUtc.
        /// </summary>
        internal static CorsSetting MapToDataModel(IDataReader reader)
        {
            if (reader == null)
                return null;

            var dataModel = new CorsSetting
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                CorsTypeId = reader.GetByte(reader.GetOrdinal("CorsTypeId")),
                Value = reader.GetString(reader.GetOrdinal("Value")),
                LastModified = reader.GetDateTime(reader.GetOrdinal("LastModified"))
            };

            return dataModel;
        }
    }
}
