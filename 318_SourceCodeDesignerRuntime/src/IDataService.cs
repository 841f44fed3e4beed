/*
 * Declares the data operations the designer runtime depends on: process lookup by name, numeric id
 * or JSON id, per-user favorites keyed by a fully qualified name, per-user options and tips, and
 * per-version process definitions.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using System.Collections.Generic;

namespace SourceCode.Designer.Runtime
{
    public interface IDataService
    {
        List<SourceCode.WebDesigner.Management.ProcessInfo> FindProcessesByName(string processName);
        IEnumerable<string> GetUserFavorites(string fqn);
        /// <summary>
        /// Each pair holds a step identifier and its configuration text, the same shape
        /// FavoritesConfiguration turns into table rows.
        /// </summary>
        void SaveUserFavorites(IEnumerable<Tuple<int, string>> configuration, string fqn);
        void RemoveUserFavorite(int stepId, string fqn);
        IProcessInfo GetProcessInfo(string jsonId);
        IProcessInfo GetProcessInfo(int processId);
        void SetAllUserOptionsTips(string userName);
        void SetUserOptionsTips(string userName, UserOptionsTipTypes tipType, bool value);
        bool GetUserOptions(string userName);
        void SetUserOptions(string userName, bool canvasSectionInverted);
        IEnumerable<UserOptionsTip> GetUserOptionsTips(string userName, out bool runDayZeroScript);
        void RunDayZeroScript(string userName);
        IProcessInfo GetProcessJson(int processId, string userName);
        IProcessHistoryInfo GetProcessDefinitionPerVersion(int processId, string processVersion);  
    }
}
