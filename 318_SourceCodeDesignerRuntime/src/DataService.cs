/*
 * Reads and writes designer data through stored procedures in the [Designer] schema. Each public
 * method opens its own Dac from settings bound to "HostServerDB", passes parameters as alternating
 * name and value arguments, and disposes the Dac (and any reader) before it returns. Read methods
 * map result rows into process, history, favorite or user-option objects, and write methods return
 * nothing. The only state shared between calls is the settings object. GetUserOptionsTips reports
 * through its out flag when RunDayZeroScript applies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.Data;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Management;
using ProcessInfo = SourceCode.WebDesigner.Management.ProcessInfo;
using ProcessHistoryInfo = SourceCode.Designer.Client.ProcessHistoryInfo;

namespace SourceCode.Designer.Runtime
{
    internal class DataService : IDataService
    {
        private const string HostServerDB = "HostServerDB";
        /// <summary>
        /// Built once in the constructor and reused by every CreateDac call, so all methods target
        /// the same configured database.
        /// </summary>
        private DacSettings _dacSettings;

        internal DataService()
        {
            _dacSettings = new DacSettings(HostServerDB);
        }

        /// <summary>
        /// Returns a new Dac on each call. The caller owns it and must dispose it, which every
        /// method here does with a using block.
        /// </summary>
        private Dac CreateDac()
        {
            return _dacSettings.Create();
        }

        public List<ProcessInfo> FindProcessesByName(string processName)
        {
            using (var dac = this.CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[FindProcessesByName]",
                    "Name", processName))
                {
                    // PopulateVersionList receives the open reader and must consume it here,
                    // before the using blocks dispose the reader and the Dac.
                    return ProcessInfo.PopulateVersionList(reader);
                }
            }
        }

        public IProcessInfo GetProcessInfo(string jsonId)
        {
            using (var dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[GetProcessInfoByJsonId]",
                    "JsonId", jsonId))
                {
                    // FirstOrDefault runs inside the using blocks, so the first row is read while
                    // the reader is still open. It returns null when no row matches, and any
                    // further rows are ignored.
                    return SourceCode.Designer.Client.ProcessInfo.Create(reader).FirstOrDefault();
                }
            }
        }

        public IProcessInfo GetProcessInfo(int processId)
        {
            using (var dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[GetProcessInfoByProcessId]",
                    "ProcessId", processId))
                {
                    // Same mapping and null-on-no-row result as the JsonId overload, keyed on the
                    // numeric process id instead.
                    return SourceCode.Designer.Client.ProcessInfo.Create(reader).FirstOrDefault();
                }
            }
        }

        public IEnumerable<string> GetUserFavorites(string fqn)
        {
            // Returns an empty list rather than null when the user has no favorites.
            var favorites = new List<string>();
            using (var dac = this.CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[GetUserFavorites]",
                    "Username", fqn))
                {
                    while (reader.Read())
                    {
                        favorites.Add(reader.GetString(0));
                    }
                }
            }

            return favorites;
        }

        public void SaveUserFavorites(IEnumerable<Tuple<int, string>> configuration, string fqn)
        {
            using (var dac = this.CreateDac())
            {
                // The whole set of (int, string) pairs is wrapped in one FavoritesConfiguration
                // and sent as a single Config parameter, so the procedure receives every pair in
                // one call.
                dac.ExecuteNonQuery("[Designer].[UpdateUserFavorite]",
                    "Username", fqn,
                    "Config", new FavoritesConfiguration(configuration));
            }
        }

        public void RemoveUserFavorite(int stepId, string fqn)
        {
            using (var dac = this.CreateDac())
            {
                dac.ExecuteNonQuery("[Designer].[RemoveUserFavorite]",
                    "Username", fqn,
                    "StepId", stepId);
            }
        }

        public void SetAllUserOptionsTips(string userName)
        {
            using (var dac = this.CreateDac())
            {
                // Sends only the user name and a fixed true value, with no tip type, so one call
                // covers every tip for that user.
                dac.ExecuteNonQuery("[Designer].[SetAllUserOptionsTips]",
                    "UserName", userName,
                    "Value", true);
            }
        }

        public void SetUserOptionsTips(string userName, UserOptionsTipTypes tipType, bool value)
        {
            using (var dac = this.CreateDac())
            {
                // The enum is sent as its int value, matching the int read back and cast to
                // UserOptionsTipTypes in GetUserOptionsTips.
                dac.ExecuteNonQuery("[Designer].[SetUserOptionsTips]",
                    "UserName", userName,
                    "TipType", (int)tipType,
                    "Value", value);
            }
        }

        public bool GetUserOptions(string userName)
        {
            using (var dac = this.CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[GetUserOptions]", "UserName", userName))
                {
                    // Only the first column of the first row is used.
                    if (reader.Read())
                    {
                        return reader.GetBoolean(0);
                    }
                }
            }

            // With no row for the user, the result defaults to true.
            return true;
        }

        public void SetUserOptions(string userName, bool canvasSectionInverted)
        {
            using (var dac = this.CreateDac())
            {
                dac.ExecuteNonQuery("[Designer].[SetUserOptions]",
                    "UserName", userName,
                    "CanvasSelectionInverted", canvasSectionInverted);
            }
        }

        public IEnumerable<UserOptionsTip> GetUserOptionsTips(string userName, out bool runDayZeroScript)
        {
            var tips = new List<UserOptionsTip>();
            // The out parameter must be assigned on every path. It stays false when there are no
            // rows or when every row has a non-null value in column 1.
            runDayZeroScript = false;

            using (Dac dac = CreateDac())
            {
                using (var reader = dac.ExecuteReader("[Designer].[GetUserOptionsTips]", "UserName", userName))
                {
                    while (reader.Read())
                    {
                        var tip = new UserOptionsTip();
                        tip.tipType = (UserOptionsTipTypes)reader.GetInt32(0);
                        // Column 1 is preferred. When it is null, column 2 supplies the value and
                        // the flag is set. For example, the row (3, NULL, true) yields tipValue
                        // true and runDayZeroScript true. A single such row sets the flag for the
                        // whole result.
                        if (!reader.IsDBNull(1))
                        {
                            tip.tipValue = reader.GetBoolean(1);
                        }
                        else
                        {
                            tip.tipValue = reader.GetBoolean(2);
                            runDayZeroScript = true;
                        }

                        tips.Add(tip);
                    }
                }
            }

            return tips;
        }

        /// <summary>
        /// Pairs with the runDayZeroScript flag returned by GetUserOptionsTips. The caller decides
        /// whether to invoke it.
        /// </summary>
        public void RunDayZeroScript(string userName)
        {
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Designer].[UserOptionsInsertMissingData]",
                                    "Username",
                                    userName);
            }
        }

        public IProcessInfo GetProcessJson(int processId, string userName)
        {
            IProcessInfo obj = null;
            using (Dac dac = CreateDac())
            {
                // Unlike GetProcessInfo, this also passes the user name to the procedure. The
                // result is null when no row comes back.
                using (var reader = dac.ExecuteReader("[Designer].[GetProcessPerId]",
                    "Id", processId,
                    "UserName", userName))
                {
                    obj = SourceCode.Designer.Client.ProcessInfo.Create(reader).FirstOrDefault();
                }
            }

            return obj;
        }

        public IProcessHistoryInfo GetProcessDefinitionPerVersion(int processId, string processVersion)
        {
            ProcessHistoryInfo definitionObj = null;
            using (var dac = CreateDac())
            {
                // The version is passed as a string, and the result is null when the procedure
                // returns no history row.
                using (var reader = dac.ExecuteReader("[Designer].[GetProcessPerVersion]",
                    "Id", processId,
                    "Version", processVersion))
                {
                    definitionObj = ProcessHistoryInfo.Create(reader).FirstOrDefault();
                }
            }

            return definitionObj;
        }
    }
}
