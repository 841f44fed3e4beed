/*
 * Stores and reads a user's toolbox favorites, keyed by environment and username, through Designer
 * stored procedures, and hands them to callers as JSON text. GetUserFavorites wraps each non-empty
 * Config string from the result rows in a ToolboxFavoriteItem and serializes the list.
 * SaveUserFavorites calls ResetUserFavorites and then saves one row per element of the incoming
 * JSON array. RemoveUserFavorite deletes one entry by StepId; when that returns no rows, it writes
 * a placeholder row so the user still has a record. Each procedure call uses a SQLConnectionClass
 * inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using Newtonsoft.Json;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Config
{
    /// <summary>
    /// Encapsulates the data access implementation for accessing WebDesigner data.
    /// </summary>
    public class Favorites
    {
        /// <summary>
        /// Gets the user favorites.
        /// </summary>
        /// <param Name="host">The host.</param>
        /// <param Name="username">The username.</param>
        /// <returns></returns>
        public virtual string GetUserFavorites(string host, string username)
        {
            List<ToolboxFavoriteItem> favorites = new List<ToolboxFavoriteItem>();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@Environment", host));
            parameters.Add(new SqlParameter("@Username", username));

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                using (SqlDataReader rdr = DbConn.ExecuteReader(true, "[Designer].[GetUserFavorites]", parameters))
                {
                    // #2077 Also assumes zero rows
                    if (!rdr.HasRows)
                        return string.Empty;

                    // Only non-empty Config strings become items, so the placeholder row from
                    // RemoveUserFavorite, whose Config is empty, is dropped here. A user with only
                    // that row gets "[]", while a user with no rows at all gets string.Empty
                    // above.
                    while (rdr.Read())
                    {
                        string config = rdr.SafeGetString("Config");
                        if (!String.IsNullOrEmpty(config))
                        {
                            favorites.Add(new ToolboxFavoriteItem() { config = config });
                        }
                    }
                }
            }

            // Null and default-valued members of each item are left out of the JSON.
            return JsonConvert.SerializeObject(favorites, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore
                });
        }

        /// <summary>
        /// Saves the user favorites.
        /// </summary>
        /// <param Name="host">The host.</param>
        /// <param Name="username">The username.</param>
        /// <param Name="configuration">The configuration.</param>
        public virtual void SaveUserFavorites(string host, string username, string configuration)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // This is parsed before the reset runs, so malformed JSON throws before any stored
            // favorite is touched. Each element is expected to be a JSON object with a
            // uniqueIdentifier property.
            List<dynamic> favorites = JsonConvert.DeserializeObject<List<dynamic>>(configuration);

            using (SQLConnectionClass DbConnRemove = new SQLConnectionClass(string.Empty))
            {
                parameters.Add(new SqlParameter("@Environment", host));
                parameters.Add(new SqlParameter("@Username", username));

                DbConnRemove.ExecuteNonQuery(true, "[Designer].[ResetUserFavorites]", parameters);
                // The same list is reused for every insert below, so it is emptied after each
                // call; otherwise the next call would carry duplicate parameters.
                parameters.Clear();
            }

            foreach (var favorite in favorites)
            {
                using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
                {
                    parameters.Add(new SqlParameter("@Environment", host));
                    parameters.Add(new SqlParameter("@Username", username));
                    // StepId is the raw value of the element's uniqueIdentifier, and Config is the
                    // element's own JSON text. GetUserFavorites later returns that text in each
                    // item's config field.
                    parameters.Add(new SqlParameter("@StepId", favorite.uniqueIdentifier.Value));
                    parameters.Add(new SqlParameter("@Config", favorite.ToString()));
                    DbConn.ExecuteNonQuery(true, "[Designer].[SaveUserFavorites]", parameters);
                    parameters.Clear();
                };
            }
        }

        /// <summary>
        /// Removes the user favorite.
        /// </summary>
        /// <param Name="host">The host.</param>
        /// <param Name="username">The username.</param>
        /// <param Name="uniqueIdentifier">The unique identifier.</param>
        public virtual void RemoveUserFavorite(string host, string username, string uniqueIdentifier)
        {
            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                var parameters = new List<SqlParameter>();

                parameters.Add(new SqlParameter("@Environment", host));
                parameters.Add(new SqlParameter("@Username", username));
                parameters.Add(new SqlParameter("@StepId", uniqueIdentifier));

                using (SqlDataReader rdr = DbConn.ExecuteReader(true, "[Designer].[RemoveUserFavorite]", parameters))
                {
                    // Make sure an empty user profile is still kept in the database.
                    parameters.Clear();
                    // When the removal procedure returns no rows, the placeholder insert runs; any
                    // returned row skips it.
                    if (!rdr.HasRows)
                    {
                        parameters.Add(new SqlParameter("@Environment", host));
                        parameters.Add(new SqlParameter("@Username", username));
                        // StepId -1 and an empty Config form the placeholder row, which goes
                        // through the same save procedure as real favorites.
                        parameters.Add(new SqlParameter("@StepId", -1));
                        parameters.Add(new SqlParameter("@Config", ""));
                        DbConn.ExecuteNonQuery(true, "[Designer].[SaveUserFavorites]", parameters);
                        parameters.Clear();
                    }
                }
            }
        }
    };
};
