/*
 * Models one permission row that links an action name, an object GUID and a user name, and builds
 * it from the current row of a data reader.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data.Models
{
    public class ServiceObjectPermission
    {
        public int Id { get; set; }

        public string ActionName { get; set; }

        public Guid ObjectGuid { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The reader must be on a row. The four columns are found by name, and a NULL in any of
        /// them makes the typed getter throw. Unlike the other models, this type has no
        /// LastModified.
        /// </summary>
        internal static ServiceObjectPermission MapToDataModel(IDataReader reader)
        {
            if (reader == null)
                return null;

            var dataModel = new ServiceObjectPermission
            {
                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                ActionName = reader.GetString(reader.GetOrdinal("ActionName")),
                ObjectGuid = reader.GetGuid(reader.GetOrdinal("ObjectGuid")),
                UserName = reader.GetString(reader.GetOrdinal("UserName"))
            };

            return dataModel;
        }
    }
}
