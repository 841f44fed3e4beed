/*
 * Finds the users who hold every required action on every listed SmartObject, using the admin
 * user, SmartObject and action mappings stored in the host server database. The parameterless
 * constructor takes its settings from DatabaseContext.CreateDacSettings, and the other constructor
 * accepts settings passed in. The query method streams the mapping rows and keeps only those for
 * requested SmartObjects. It then groups them by user and by SmartObject, and returns the users
 * whose actions cover the whole requirement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Data
{
    /// <summary>
    /// Represents database object responsible for retrieving user's permissions.
    /// </summary>
    public class SecurityManagementRepository : ISecurityManagementRepository
    {
        /// <summary>
        /// The ordering decides the order of the returned users, because GroupBy emits groups in
        /// the order of each user's first row.
        /// </summary>
        private const string MappingsQuery = @"
SELECT [UserName], [SmartObjectName], [ActionName]
FROM [HostServer].[SelectK2ApiObjectMappingsForAdmins]
ORDER BY [SmartObjectName], [UserName]";

        private readonly DacSettings _dacSettings;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityManagementRepository"/> class.
        /// </summary>
        public SecurityManagementRepository() : this(DatabaseContext.CreateDacSettings())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityManagementRepository"/> class.
        /// </summary>
        /// <param name="dacSettings">The <see cref="DacSettings"/> instance to initialize with</param>
        /// <exception cref="ArgumentNullException"><paramref name="dacSettings"/> is null.</exception>
        public SecurityManagementRepository(DacSettings dacSettings)
        {
            if (dacSettings is null)
            {
                throw new ArgumentNullException(nameof(dacSettings));
            }

            _dacSettings = dacSettings;
        }

        /// <inheritdoc />
        public List<string> GetUsersWithSmartBoxObjectPermissions(IDictionary<string, string[]> requiredPermissions)
        {
            if (requiredPermissions is null)
            {
                throw new ArgumentNullException(nameof(requiredPermissions));
            }

            using (var dac = new Dac(_dacSettings))
            using (var dataReader = dac.ExecuteReader(CommandType.Text, MappingsQuery))
            {
                var rawUserSmoPermissions = new List<Tuple<string, string, string>>();
                // A null reader is treated like an empty result, so the method returns an empty
                // list.
                while (dataReader != null && dataReader.Read())
                {
                    var smoName = dataReader.GetValueOrDefault<string>("SmartObjectName");
                    // Rows whose SmartObject name is null or empty are skipped, and names are
                    // matched against the requested keys ignoring case.
                    if (!string.IsNullOrEmpty(smoName) && requiredPermissions.Keys.Contains(smoName, StringComparer.InvariantCultureIgnoreCase))
                    {
                        rawUserSmoPermissions.Add(
                            new Tuple<string, string, string>(
                                dataReader.GetValueOrDefault<string>("UserName"),
                                smoName,
                                dataReader.GetValueOrDefault<string>("ActionName")));
                    }
                }

                // User names are merged ordinally ignoring case, so "Domain\Ann" and "DOMAIN\ann"
                // become one user, and each user's actions are gathered per SmartObject name
                // ignoring case.
                var rawUserSmoPermissionsGrouped = rawUserSmoPermissions
                    .GroupBy(
                        users => users.Item1,
                        user => new { SMOName = user.Item2, Action = user.Item3 },
                        StringComparer.OrdinalIgnoreCase)
                    .Select(smos => new
                    {
                        User = smos.Key,
                        SmartObjects = smos.GroupBy(smo => smo.SMOName, a => new { Action = a.Action }, StringComparer.InvariantCultureIgnoreCase)
                            .ToDictionary(smo => smo.Key, a => a.Select(f => f.Action).ToArray(), StringComparer.InvariantCultureIgnoreCase),
                    });

                // The initial empty array is never read, because TryGetValue assigns it before
                // Except uses it and a failed lookup short-circuits the condition.
                string[] actual = new string[0];
                // A user is kept only if every required SmartObject appears among their rows and
                // every required action is among their actions, ignoring case. Example: with
                // {"Emp": ["Read","Update"]}, a user with Emp:[read] fails because Except leaves
                // "Update", while one with Emp:[READ, update, delete] passes. A required entry
                // with a null key or null value excludes everyone, and an empty dictionary keeps
                // no rows, so the result is an empty list.
                return rawUserSmoPermissionsGrouped
                    .Where(p => p.SmartObjects != null && requiredPermissions.All(smo => smo.Key != null && smo.Value != null && p.SmartObjects.TryGetValue(smo.Key, out actual) && !smo.Value.Except(actual, StringComparer.OrdinalIgnoreCase).Any()))
                    .Select(p => p.User)
                    .ToList();
            }
        }
    }
}
