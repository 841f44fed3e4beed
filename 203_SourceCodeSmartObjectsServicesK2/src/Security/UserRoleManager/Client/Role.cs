namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Role entity
    /// </summary>
    internal class Role : UserGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Role"/> class.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <param name="name">The name.</param>
        public Role(string securityLabel, string name)
            : base("Role", securityLabel, name)
        {
        }

        /// <summary>
        /// Converts ADO.NET <see cref="DataRow"/> object to CALRELIO Management API Role object
        /// </summary>
        /// <param name="dataRow">DataRow object</param>
        /// <param name="securityLabel">Security label</param>
        /// <returns>Role object</returns>
        internal static Role Convert(DataRow dataRow, string securityLabel)
        {
            // Column 0 holds the FQN, which is also used as the role name; column 1 is the
            // description.
            var fqn = dataRow[0] as string;
            return new Role(securityLabel, fqn)
            {
                Description = dataRow[1] as string,
                FQN = dataRow[0] as string,
            };
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="dataTable">ADO.NET DataTable</param>
        /// <param name="securityLabel">Security Label</param>
        /// <returns>Enumerable collection of CALRELIO Management API Role object</returns>
        internal static IEnumerable<Role> GetEnumerable(DataTable dataTable, string securityLabel)
        {
            // Rows are converted lazily, so the table must stay unchanged until enumeration
            // finishes.
            foreach (DataRow row in dataTable.Rows)
            {
                yield return Convert(row, securityLabel);
            }
        }
    }
}
