/*
 * Holds one user's or group's create, update and delete rights for the SmartBox application. It
 * converts these rights between UserGroup arrays, DataTables and item sequences. The parameterless
 * GetDataTable declares the UsersGroups, create, update and delete columns. Convert(DataRow) reads
 * those columns and GetDataTable(values, type, delete) fills them, so a column name must change in
 * all three places. Convert(UserGroup[]) and GetEnumerable fill DisplayName from
 * UserRoleManagerCache.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class SmartBoxAdmin
    {
        public const string Application = "SmartBox";
        public const string Domain = "SmartBoxService";
        private const string _createObject = "create";
        private const string _deleteObject = "delete";
        private const string _updateObject = "update";
        private const string _usersGroups = "UsersGroups";

        public bool CreateObject
        {
            get;
            set;
        }

        public bool DeleteObject
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public bool UpdateObject
        {
            get;
            set;
        }

        public string DisplayName {
            get;
            set;
        }
        /// <summary>
        /// Yields one item per group, lazily. The name comes from FQN and all rights stay false.
        /// The cache is queried only as the sequence is enumerated.
        /// </summary>
        internal static IEnumerable<SmartBoxAdmin> Convert(UserGroup[] UserGroups, UserRoleManagerCache userRoleManagerCache)
        {
            foreach (var userGroup in UserGroups)
            {
                var AccessItem = new SmartBoxAdmin
                {
                    Name = userGroup.FQN,
                    Type = userGroup.Type,
                };

                AccessItem.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(AccessItem.Name);
                yield return AccessItem;
            }
        }
        /// <summary>
        /// Convert.ToBoolean throws InvalidCastException on DBNull, so every rights column of the
        /// row needs a value.
        /// </summary>
        internal static SmartBoxAdmin Convert(DataRow dataRow, string type) => new SmartBoxAdmin
        {
            Name = dataRow[_usersGroups] as string,
            CreateObject = System.Convert.ToBoolean(dataRow[_createObject]),
            UpdateObject = System.Convert.ToBoolean(dataRow[_updateObject]),
            DeleteObject = System.Convert.ToBoolean(dataRow[_deleteObject]),
            Type = type
        };

        internal static DataTable GetDataTable() => new DataTable
        {
            Columns = { { _usersGroups, typeof(string) },
                            { _createObject, typeof(bool) },
                            { _updateObject, typeof(bool) },
                            { _deleteObject, typeof(bool) }
                        }
        };

        /// <summary>
        /// Only items whose Type equals type exactly become rows. With delete true, every rights
        /// column is false: an item granting create and update still yields a row with its name and
        /// no rights.
        /// </summary>
        internal static DataTable GetDataTable(SmartBoxAdmin[] values, string type, bool delete = false)
        {
            var dataTable = GetDataTable();

            foreach (var value in values.EmptyIfNull())
            {
                if (value.Type == type)
                {
                    var newRow = dataTable.NewRow();
                    newRow[_usersGroups] = value.Name;
                    newRow[_createObject] = !delete && value.CreateObject;
                    newRow[_updateObject] = !delete && value.UpdateObject;
                    newRow[_deleteObject] = !delete && value.DeleteObject;

                    dataTable.Rows.Add(newRow);
                }
            }

            return dataTable;
        }

        internal static IEnumerable<SmartBoxAdmin> GetEnumerable(DataTable dataTable, string type, UserRoleManagerCache userRoleManagerCache)
        {
            // As an iterator, this replacement and the row reads run only when enumeration begins,
            // not when the method is called.
            dataTable.ReplaceValues<bool>(false, true);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var AccessItem = Convert(dataRow, type);
                AccessItem.DisplayName = userRoleManagerCache.GetUserGroupDisplayName(AccessItem.Name);
                yield return AccessItem;
            }
        }
    }
}
