using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Authorization.Interfaces;

namespace SourceCode.Authorization
{
    /// <summary>
    /// Plain data holder; all properties are settable, so equality and hashing follow whatever
    /// values are current.
    /// </summary>
    [Serializable]
    public class AuthorizationObjectInfo : IAuthorizationObjectInfo
    {
        public AuthorizationObjectInfo()
        { }

        public AuthorizationObjectInfo(string name, Guid classId)
        {
            Name = name;
            ClassId = classId;
        }

        public AuthorizationObjectInfo(string name, Guid classId, Guid objectId, long rights)
        {
            Name = name;
            ClassId = classId;
            ObjectId = objectId;
            Rights = rights;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public Guid ClassId { get; set; }
        public Guid ObjectId { get; set; }
        public long Rights { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            AuthorizationObjectInfo info = obj as AuthorizationObjectInfo;
            if (info == null)
                return false;

            // Identity is the case-insensitive name plus class id; ObjectId, DisplayName and
            // Rights are ignored, so two rows for one object with different rights compare equal.
            return String.Equals(Name, info.Name, StringComparison.InvariantCultureIgnoreCase) && ClassId == info.ClassId;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // A null and an empty name hash the same, matching Equals, which treats them alike.
            // The hash ignores case in the same way Equals compares names.
            var name = string.IsNullOrEmpty(Name) ? "" : Name;
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(name) + ClassId.GetHashCode();
        }

        /// <summary>
        /// Convert all remaining records to an IAuthorizationObjectInfo collection.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>An query object result</returns>
        /// <exception cref="System.ArgumentNullException"/>
        internal static List<IAuthorizationObjectInfo> ReadObjectInfos(IDataReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            int ordinalObjectId = reader.GetOrdinal("ObjectID");
            int ordinalObjectName = reader.GetOrdinal("ObjectName");
            int ordinalDisplayName = reader.GetOrdinal("DisplayName");
            int ordinalClassId = reader.GetOrdinal("ClassID");
            int ordinalRights = reader.GetOrdinal("Rights");
            var result = new List<IAuthorizationObjectInfo>();
            // Reads every remaining row; the caller must not call Read first or the first row is
            // lost.
            while (reader.Read())
            {
                var objInfo = ReadObjectInfosGivenOrdinals(reader, ordinalObjectId, ordinalObjectName, ordinalDisplayName, ordinalClassId, ordinalRights);
                result.Add(objInfo);
            }

            return result;
        }

        /// <summary>
        /// Reads the object given ordinals.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="ordinalObjectId">The ordinal object id.</param>
        /// <param name="ordinalObjectName">Name of the ordinal object.</param>
        /// <param name="ordinalDisplayName">The ordinal display name.</param>
        /// <param name="ordinalClassId">The ordinal class id.</param>
        /// <param name="ordinalRights">The ordinal rights.</param>
        /// <returns>An object info read from the current record.</returns>
        private static IAuthorizationObjectInfo ReadObjectInfosGivenOrdinals(
            IDataReader reader,
            int ordinalObjectId,
            int ordinalObjectName, int ordinalDisplayName, int ordinalClassId, int ordinalRights)
        {
            // No DBNull checks: a null in any of these five columns throws.
            return new AuthorizationObjectInfo { ObjectId = reader.GetGuid(ordinalObjectId), Name = reader.GetString(ordinalObjectName), DisplayName = reader.GetString(ordinalDisplayName), ClassId = reader.GetGuid(ordinalClassId), Rights = reader.GetInt64(ordinalRights) };
        }
    }
}
