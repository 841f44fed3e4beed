/*
 * Holds one user's or group's SmartObject method rights for the SmartBox application (Create,
 * Save, Delete, Load, GetList and modify). It converts these rights between UserGroup arrays,
 * DataTables and item sequences. The parameterless GetDataTable defines the seven columns.
 * Convert(DataRow) reads them and GetDataTable(values, type, delete) fills them, so a column name
 * must change in all three places. Unlike SmartBoxAdmin, DisplayName is copied from the UserGroup
 * itself. Items read back from a table get no display name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
using SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class SmartBoxObjectAdmin
    {
        private const string _create = "Create";
        private const string _delete = "Delete";
        private const string _getList = "GetList";
        private const string _load = "Load";
        /// <summary>
        /// The ModifyObject property is stored under this column name, "modify", not under its own
        /// name.
        /// </summary>
        private const string _modifyObject = "modify";
        private const string _save = "Save";
        private const string _usersGroups = "UsersGroups";
        public const string Application = "SmartBox";
        public const string Domain = "SmartBoxService";

        public bool Create
        {
            get;
            set;
        }

        public bool Delete
        {
            get;
            set;
        }

        public bool GetList
        {
            get;
            set;
        }

        public bool Load
        {
            get;
            set;
        }

        public bool ModifyObject
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public bool Save
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public string DisplayName {
            get;
            set;
        }

        /// <summary>
        /// Yields one item per group, lazily. The name comes from FQN, the display name comes from
        /// the group, and all six rights stay false.
        /// </summary>
        internal static IEnumerable<SmartBoxObjectAdmin> Convert(UserGroup[] UserGroups)
        {
            foreach (var userGroup in UserGroups)
            {
                var AccessItem = new SmartBoxObjectAdmin
                {
                    Name = userGroup.FQN,
                    Type = userGroup.Type,
                    DisplayName = userGroup.DisplayName
                };
                yield return AccessItem;
            }
        }

        /// <summary>
        /// Convert.ToBoolean throws InvalidCastException on DBNull, so each of the six rights
        /// columns needs a value.
        /// </summary>
        internal static SmartBoxObjectAdmin Convert(DataRow dataRow, string type) => new SmartBoxObjectAdmin
        {
            Name = dataRow[_usersGroups] as string,
            Create = System.Convert.ToBoolean(dataRow[_create]),
            Save = System.Convert.ToBoolean(dataRow[_save]),
            Delete = System.Convert.ToBoolean(dataRow[_delete]),
            Load = System.Convert.ToBoolean(dataRow[_load]),
            GetList = System.Convert.ToBoolean(dataRow[_getList]),
            ModifyObject = System.Convert.ToBoolean(dataRow[_modifyObject]),
            Type = type
        };

        internal static DataTable GetDataTable() => new DataTable
        {
            Columns = { { _usersGroups, typeof(string) },
                            { _create, typeof(bool) },
                            { _save, typeof(bool) },
                            { _delete, typeof(bool) },
                            { _load, typeof(bool) },
                            { _getList, typeof(bool) },
                            { _modifyObject, typeof(bool) }
                        }
        };

        /// <summary>
        /// Only items whose Type equals type exactly become rows. With delete true, every rights
        /// column is written as false: for example, an item with Create and Load true yields a row
        /// with its name and six false values.
        /// </summary>
        internal static DataTable GetDataTable(SmartBoxObjectAdmin[] values, string type, bool delete = false)
        {
            var dataTable = GetDataTable();

            foreach (var value in values.EmptyIfNull())
            {
                if (value.Type == type)
                {
                    var newRow = dataTable.NewRow();
                    newRow[_usersGroups] = value.Name;
                    newRow[_create] = !delete && value.Create;
                    newRow[_save] = !delete && value.Save;
                    newRow[_delete] = !delete && value.Delete;
                    newRow[_load] = !delete && value.Load;
                    newRow[_getList] = !delete && value.GetList;
                    newRow[_modifyObject] = !delete && value.ModifyObject;

                    dataTable.Rows.Add(newRow);
                }
            }

            return dataTable;
        }

        internal static IEnumerable<SmartBoxObjectAdmin> GetEnumerable(DataTable dataTable, string type)
        {
            // As an iterator, this replacement and the conversion run only when enumeration
            // begins. DisplayName stays null on the items yielded here.
            dataTable.ReplaceValues<bool>(false, true);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                yield return Convert(dataRow, type);
            }
        }
    }
}
