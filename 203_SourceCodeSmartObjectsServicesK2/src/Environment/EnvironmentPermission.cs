/*
 * Translates environment permission entries between DataRow form and a local object. Reading a row
 * treats a non-null action column as granted, and writing appends a new row to a table supplied by
 * the caller.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    public class EnvironmentPermission
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public bool ReadOnly { get; set; }
        public bool Modify { get; set; }

        /// <summary>
        /// Each action flag is true when its column holds any non-DBNull value and false for
        /// DBNull; the stored value itself is not inspected. DisplayName is not filled from the
        /// row.
        /// </summary>
        internal static EnvironmentPermission Convert(DataRow value)
        {
            return new EnvironmentPermission
            {
                Name = System.Convert.ToString(value["UsersGroups"]),
                Type = System.Convert.ToString(value["Type"]),
                ReadOnly = System.Convert.IsDBNull(value["ObjectAction_ReadOnly"]) ? false : true,
                Modify = System.Convert.IsDBNull(value["ObjectAction_Modify"]) ? false : true
            };
        }

        /// <summary>
        /// The table must already define the four columns written below, or the assignments throw.
        /// </summary>
        internal static void ConvertToRow(ref DataTable permissionsTable, EnvironmentPermission permission)
        {
            var permRow = permissionsTable.NewRow();
            permRow["UsersGroups"] = permission.Name;
            permRow["Type"] = permission.Type;
            permRow["ObjectAction_ReadOnly"] = permission.ReadOnly;
            permRow["ObjectAction_Modify"] = permission.Modify;
            permissionsTable.Rows.Add(permRow);
        }
    }
}
