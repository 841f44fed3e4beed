/*
 * Reads and writes a user's editor preferences and per-type tip flags through Designer stored
 * procedures keyed by username, and returns reads as JSON. GetUserOptions fills a UserPreferences
 * object from the first result row. GetUserOptionsTips builds one UserOptionsTip per row and falls
 * back to DefaultValue wherever the user's Value is DB null. If any fallback happened, it starts
 * RunDayZeroScript on a background task without awaiting it. The setters pass their arguments
 * straight to procedures, each on its own connection in a using block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using Newtonsoft.Json;
using SourceCode.WebDesigner.ServerProvider;
using System.Threading.Tasks;

namespace SourceCode.WebDesigner.Config
{
    public class UserOptions
    {
        public virtual void SetAllUserOptionsTips(string UserName)
        {
            List<UserOptionsTip> tips = new List<UserOptionsTip>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));
            parameters.Add(new SqlParameter("@Value", false));

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                DbConn.ExecuteNonQuery(true, "[Designer].[SetAllUserOptionsTips]", parameters);
            }
        }

        public virtual void SetUserOptionsTips(string UserName, UserOptionsTipTypes TipType, byte Value)
        {
            List<UserOptionsTip> tips = new List<UserOptionsTip>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));
            // The tip type is sent as its integer enum value, the same form GetUserOptionsTips
            // casts back from the TipType column.
            parameters.Add(new SqlParameter("@TipType", (int)TipType));
            parameters.Add(new SqlParameter("@Value", (byte)Value));

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                DbConn.ExecuteNonQuery(true, "[Designer].[SetUserOptionsTips]", parameters);
            }
        }

        public virtual string GetUserOptions(string UserName)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));

            UserPreferences userPreferences = new UserPreferences();

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                using (SqlDataReader rdr = DbConn.ExecuteReader(true, "[Designer].[GetUserOptions]", parameters))
                {
                    // Only the first row is used; with no row, canvasSelectionInverted keeps the
                    // value UserPreferences starts with. A DB null in the column makes
                    // Convert.ToBoolean throw InvalidCastException.
                    if (rdr.Read())
                    {
                        userPreferences.canvasSelectionInverted = Convert.ToBoolean(rdr["CanvasSelectionInverted"]);
                    }
                }
            }

            // Unlike Favorites, null and default values are written, so a false
            // canvasSelectionInverted still appears in the JSON.
            return JsonConvert.SerializeObject(userPreferences, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include,
                    DefaultValueHandling = DefaultValueHandling.Populate
                });
        }

        public virtual void SetUserOptions(string UserName, byte CanvasSectionInverted)
        {
            List<UserOptionsTip> tips = new List<UserOptionsTip>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));
            parameters.Add(new SqlParameter("@CanvasSelectionInverted", (byte)CanvasSectionInverted));

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                DbConn.ExecuteNonQuery(true, "[Designer].[SetUserOptions]", parameters);
            }
        }

        public virtual string GetUserOptionsTips(string UserName)
        {
            List<UserOptionsTip> tips = new List<UserOptionsTip>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));

            bool missingUserData = false;
            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                using (SqlDataReader rdr = DbConn.ExecuteReader(true, "[Designer].[GetUserOptionsTips]", parameters))
                {
                    while (rdr.Read())
                    {
                        UserOptionsTip tip = new UserOptionsTip();
                        // This is an unboxing cast, not a conversion, so the column must arrive
                        // boxed as the enum's underlying type.
                        tip.tipType = (UserOptionsTipTypes)rdr["TipType"];
                        // Example: a row with a null Value and a DefaultValue of 1 gives tipValue
                        // true and sets missingUserData, so the default is reported and the gap is
                        // flagged.
                        if (rdr["Value"] == DBNull.Value)
                        {
                            tip.tipValue = Convert.ToBoolean(rdr["DefaultValue"]);
                            missingUserData = true;
                        }
                        else
                        {
                            tip.tipValue = Convert.ToBoolean(rdr["Value"]);
                        }
                        tips.Add(tip);
                    }
                }
            }

            // The task is not awaited, so this call returns the defaults at once and the insert
            // runs afterwards. A failure there does not reach the caller, and until the insert
            // completes, repeated calls can start it again.
            if (missingUserData)
                Task.Run(() => { RunDayZeroScript(UserName); });

            return JsonConvert.SerializeObject(tips, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include,
                    DefaultValueHandling = DefaultValueHandling.Populate
                });
        }

        /// <summary>
        /// Passes only the username to UserOptionsInsertMissingData on its own connection; it is
        /// called from the background task in GetUserOptionsTips.
        /// </summary>
        private void RunDayZeroScript(string UserName)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@Username", UserName));

            using (SQLConnectionClass DbConn = new SQLConnectionClass(string.Empty))
            {
                DbConn.ExecuteNonQuery(true, "[Designer].[UserOptionsInsertMissingData]", parameters);
            }
        }
    }
}
